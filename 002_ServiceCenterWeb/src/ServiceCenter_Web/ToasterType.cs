/*
 * Enumerates two toaster kinds, standard and overdue, numbered 0 and 1.
 */
namespace ServiceCenter_Web
{
    internal enum ToasterType
    {
        Standard = 0,
        Overdue = 1
    }
}
