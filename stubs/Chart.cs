// Stand-in for System.Web.UI.DataVisualization.Charting.Chart (Microsoft Chart Controls, System.Web.DataVisualization.dll),
// which Mono does not ship. It holds only the members the metrics controls and their views use (Series with
// XValueMember/YValueMembers, ChartAreas[i].AxisX.LabelStyle.Angle, DataSource, DataBind) and renders the bound
// points as a plain HTML table instead of an image.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Data;
using System.Web.UI.WebControls;

namespace System.Web.UI.DataVisualization.Charting
{
    [ParseChildren(true), PersistChildren(false)]
    public class Chart : WebControl
    {
        private readonly SeriesCollection series = new SeriesCollection();
        private readonly ChartAreaCollection chartAreas = new ChartAreaCollection();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public SeriesCollection Series
        {
            get { return series; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ChartAreaCollection ChartAreas
        {
            get { return chartAreas; }
        }

        public object DataSource { get; set; }

        /// <summary>
        /// Reads each series' X and Y members from the rows of the data source (a DataSet's first table, a DataTable or a list).
        /// </summary>
        public override void DataBind()
        {
            base.DataBind();
            IEnumerable rows = DataSource as IEnumerable;
            if (DataSource is DataSet)
            {
                rows = ((DataSet)DataSource).Tables[0].DefaultView;
            }
            else if (DataSource is DataTable)
            {
                rows = ((DataTable)DataSource).DefaultView;
            }
            foreach (Series s in series)
            {
                s.Points.Clear();
                if (rows == null)
                {
                    continue;
                }
                foreach (object row in rows)
                {
                    DataPoint point = new DataPoint();
                    point.AxisLabel = Convert.ToString(DataBinder.Eval(row, s.XValueMember));
                    string[] members = s.YValueMembers.Split(',');
                    point.YValues = new double[members.Length];
                    for (int i = 0; i < members.Length; i++)
                    {
                        object y = DataBinder.Eval(row, members[i].Trim());
                        point.YValues[i] = y == null || y == DBNull.Value ? 0 : Convert.ToDouble(y);
                    }
                    s.Points.Add(point);
                }
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Table; }
        }

        /// <summary>
        /// This stub writes a header row per series (its name and Y member names) and one row per
        /// point with its label and Y values; Microsoft's Chart control renders the chart as an
        /// image instead.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (Series s in series)
            {
                writer.Write("<tr><th>" + HttpUtility.HtmlEncode(s.Name) + "</th><th>" + HttpUtility.HtmlEncode(s.YValueMembers) + "</th></tr>");
                foreach (DataPoint point in s.Points)
                {
                    writer.Write("<tr><td>" + HttpUtility.HtmlEncode(point.AxisLabel) + "</td><td>" + string.Join(", ", point.YValues) + "</td></tr>");
                }
            }
        }
    }

    public class Series
    {
        private readonly Collection<DataPoint> points = new Collection<DataPoint>();

        public string Name { get; set; }
        public string XValueMember { get; set; }
        public string YValueMembers { get; set; }

        public Collection<DataPoint> Points
        {
            get { return points; }
        }
    }

    public class DataPoint
    {
        public string AxisLabel { get; set; }
        public double[] YValues { get; set; }
    }

    public class SeriesCollection : Collection<Series>
    {
    }

    public class ChartArea
    {
        private readonly Axis axisX = new Axis();

        public string Name { get; set; }

        public Axis AxisX
        {
            get { return axisX; }
        }
    }

    public class ChartAreaCollection : Collection<ChartArea>
    {
    }

    public class Axis
    {
        private readonly LabelStyle labelStyle = new LabelStyle();

        public LabelStyle LabelStyle
        {
            get { return labelStyle; }
        }
    }

    public class LabelStyle
    {
        /// <summary>
        /// Stored but never read in this stub; in the Chart Controls it rotates the axis labels.
        /// </summary>
        public int Angle { get; set; }
    }
}
