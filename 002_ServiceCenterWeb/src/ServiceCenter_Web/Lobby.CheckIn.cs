/*
 * Handles the submit of the lobby request form. It reads the selected queue, finds or creates the
 * customer and saves their mobile number, then either abandons the request being edited or creates
 * or updates a service request through CreateRequest. After a successful save it stores custom
 * field values and can notify queue members or the requested user by email and SMS on background
 * threads. In in-service mode it also writes the ticket times, then refreshes the queues and
 * resets the form. State moves between postbacks through the ViewState keys "requestMode",
 * "activeRequest" and "transferRequest" and through the page field activeRequest.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web
{
	public partial class Lobby : PageBase_LoggedIn
	{
		/// <summary>
		/// Any exception goes to ThrowException, and the finally block unblocks the UI on every
		/// path, including the early dialog-box exits.
		/// </summary>
		protected void cmdSubmit_Click(object sender, EventArgs e)
		{
			try
			{
				int customerID=0;
				int accountID=0;
				bool prevIdentified = false;
				bool continueProcess = true;
				string staffMessage = "";
				bool newCustomer = false;
				// The value 1900-01-01 marks "no date" here and for origTimeIn, scheduledTime and
				// the ticket TimeOut below.
				DateTime scheduledDate = new DateTime(1900,1,1);	// Use for appointments scheduled
				
				// The queue list value packs two parts, "queueID|queueType", so "12|Work" gives
				// queueID 12 and the Work queue type; with no selected item this throws and lands
				// in the outer catch.
				string[] vals = lstQueue.SelectedItem.Value.Split('|');
				int queueID = Convert.ToInt32(vals[0]);
				QueueType queueType = Common.GetEnumeratedTypeValue<QueueType>(vals[1]);

				string requestMode=Common.ConvertNullString(ViewState["requestMode"]);

				if (continueProcess)
				{
					CustomerDS cust=null;

					// In "walk-in-add-in" mode the stored request is ignored so a fresh request is
					// created, and the ViewState copy is kept; in every other mode the ViewState
					// copy is cleared so a later postback cannot reuse it.
					activeRequest = (ActiveRequest)ViewState["activeRequest"];
					if (requestMode.Equals("walk-in-add-in"))
					{
						activeRequest=null;
					}
					else
					{
						ViewState["activeRequest"] = null;
					}

					string mobileNumber ="";
					int mobileProviderID=0;
					// Dashes and spaces are stripped, so "555-123 4567" becomes "5551234567"; the
					// provider is read only when a number was typed, otherwise it stays 0.
					if (!String.IsNullOrEmpty(this.mobileNumber.Text))
					{
						mobileNumber = this.mobileNumber.Text;
						mobileNumber = mobileNumber.Replace("-","");
						mobileNumber = mobileNumber.Replace(" ","");
						if (!String.IsNullOrEmpty(mobileProvider.SelectedItem.Value))
						{
							mobileProviderID = Convert.ToInt32(mobileProvider.SelectedItem.Value);
						}
					}

					int originalRequestID = 0;
					DateTime origTimeIn = new DateTime(1900,1,1);
					// With no active request the customer comes from the list selection, is
					// overridden by a pending transfer, or is created when both give 0.
					if (activeRequest==null)
					{
						if (lstCustomers.SelectedIndex ==-1)
							customerID = 0;
						else
							customerID = Convert.ToInt32(lstCustomers.DataKeys[lstCustomers.SelectedIndex].Value);

						if (this.ViewState["transferRequest"]!=null)
						{
							// A transfer replaces the list choice and links the original request;
							// the original time-in is kept only when prioritize is checked, which
							// keeps the transferred customer's earlier place.
							TransferRequest tr = this.ViewState["transferRequest"] as TransferRequest;
							customerID = tr.CustomerID;
							originalRequestID = tr.OriginalRequestID;
							if (prioritizeCheckIn.Checked)
							{
								origTimeIn = tr.OriginalTimeIn;
							}
						}

						if (customerID == 0)
						{
							// CreateCustomer also returns the new account ID through its out
							// parameter; the mobile data is passed here, which is why new
							// customers skip the mobile update below.
							cust = CreateCustomer(firstName.Text, lastName.Text, middleName.Text,  accountNumber.Text, internalCustomerIDNew.Text, out accountID,mobileProviderID,mobileNumber);
							staffMessage = string.Format("{0} {1}",firstName.Text,lastName.Text);
							customerID = cust.CustomerID;
							newCustomer = true;
						}
						else
						{
							RCustomer objCust = new RCustomer();
								objCust.PrimaryConnect = this.dbConnector.GetConnectionString();
							cust = objCust.GetCustomer(customerID);
							staffMessage = string.Format("{0} {1}",cust.FirstName,cust.LastName);
							// get account number only if they searched for one account number, but selected a different customer in the list (coming from searchString)
							if (!searchString.Text.Equals(""))
							{
								RAccount objAcct = new RAccount();
								objAcct.PrimaryConnect = this.dbConnector.GetConnectionString();
								AccountDS acct = objAcct.GetAccount(searchString.Text);
								accountID = acct.AccountID;
							}
						}
					}
					else
					{
						// Editing an existing request: its scheduled date and original time-in
						// carry over into the update.
						prevIdentified = true;
						cust = activeRequest.CustomerDS;
						customerID = activeRequest.CustomerDS.CustomerID;
						scheduledDate = activeRequest.RequestDS.ScheduledDate;
						origTimeIn = activeRequest.RequestDS.RQDateIn;
						staffMessage = string.Format("{0} {1}",activeRequest.CustomerDS.FirstName,activeRequest.CustomerDS.LastName);
					}
					// Existing customers always get their mobile fields overwritten, so an empty
					// box clears the stored number and resets the provider to 0.
					if (!newCustomer)
					{
						RCustomer rCust = new RCustomer();
						rCust.PrimaryConnect = this.dbConnector.GetConnectionString();
						cust.Mobile = mobileNumber;
						if (String.IsNullOrEmpty(mobileNumber))
						{
							cust.MobileProviderID=0;
						}
						else
						{
							cust.MobileProviderID=mobileProviderID;
						}
						
						rCust.WriteCustomer(cust);
					}
					
					// Choosing the second edit-status entry on an existing request abandons it
					// with the typed reason and creates nothing.
					if (prevIdentified && editStatus.SelectedIndex==1)
					{
						AbandonRequest(activeRequest.RequestDS.RequestID, abandonReason.Text, false);
						ResetRequestForm();
						CloseModal("newRecord");
					}
					else
					{
						if (customerID >0)
						{
							string service = "";
							// A service value of -1 means "other", so the free text is sent; for a
							// listed service the ID alone identifies it.
							if (Convert.ToInt32(lstService.SelectedItem.Value)==-1)
							{
								service = otherService.Text;
							}
							else
							{
								service = "";
							}
							DateTime scheduledTime = new DateTime(1900,1,1);
							bool toNextAvailableUser = (assignToMe.Checked)?false:true;

							int ticketQueueID=0;
							int timeElapsed=0;
							// Status 0 means waiting in the lobby; in-service mode takes the
							// status from its dropdown, but a Work queue then overrides it,
							// keeping the old status on edits or using WaitingOnUserLobby for new
							// tickets.
							RequestStatusType requestStatus=0;	// waiting on lobby
							if (this.ViewState["requestMode"].ToString().Equals("inservice"))
							{
								requestStatus = Common.GetEnumeratedTypeValue<RequestStatusType>(InServiceStatus.SelectedItem.Value);
							}
							if (queueType==QueueType.Work)
							{
								if (prevIdentified)
								{
									requestStatus = activeRequest.RequestDS.Status;
								}
								else
								{
									requestStatus = RequestStatusType.WaitingOnUserLobby;
								}
							}

							int referredBy_ID=0;
							// The referral dropdown is read only when the noReferred flag is
							// false; otherwise 0 is sent.
							if (!noReferred)
							{
								referredBy_ID = Convert.ToInt32(referredBy.SelectedItem.Value);
							}
							

							ServiceRequestDS sr = null;
							// Returns the ticket queue ID, and sr receives the saved request whose
							// RequestedUserID, TimeIn and QueueID drive the notifications below.
							ticketQueueID = CreateRequest(
								queueID,
								Convert.ToInt32(lstService.SelectedItem.Value),
								service,
								notes.Text,
								Convert.ToInt32(requestedUser.SelectedItem.Value),
								cust,
								scheduledDate,
								accountID,
								toNextAvailableUser,
								activeRequest,
								requestStatus,
								timeElapsed,
								referredBy_ID,
								queueType,
								out sr,
								origTimeIn,
								originalRequestID);

							// A positive ID means the save succeeded; zero or less shows the
							// save-failure dialog.
							if (ticketQueueID > 0)
							{
								StringBuilder customFields = new StringBuilder();

								// update the custom fields
								RCustomField rcf = new RCustomField();
									rcf.PrimaryConnect = this.dbConnector.GetConnectionString();
								// Fields are processed in name order; edits also include fields
								// marked edit-only for the lobby.
								DataView dv = rcf.GetFields().Tables[0].DefaultView;
								dv.Sort ="fieldName";
								if (prevIdentified)
								{
									dv.RowFilter=String.Format("enabled = 1 AND (screenID={0} OR screenID={1} OR screenID={2})",(int)CustomFieldScreen.NewRequest,(int)CustomFieldScreen.Lobby,(int)CustomFieldScreen.LobbyEditOnly);
								}
								else
								{
									dv.RowFilter=String.Format("enabled = 1 AND (screenID={0} OR screenID={1})",(int)CustomFieldScreen.NewRequest,(int)CustomFieldScreen.Lobby);
								}

								// Each field's input is found by the ID "cf" plus the field ID,
								// such as "cf7"; types other than the listed ones save an empty
								// value.
								foreach (DataRowView row in dv)
								{
									int fieldID = Common.GetDataRowForType<int>(row,"fieldID");
									CustomFieldType fieldType = Common.GetEnumeratedTypeValue<CustomFieldType>(Common.GetDataRowString(row,"fieldType"));
									string fieldValue="";
									switch(fieldType)
									{
										case CustomFieldType.TextField:
										case CustomFieldType.Date:
										case CustomFieldType.Time:
										case CustomFieldType.PhoneNumber:
											TextBox txtTemp = (TextBox)this.tblCustomFields.FindControl(String.Format("cf{0}",fieldID));
											fieldValue = txtTemp.Text;
											break;
										case CustomFieldType.DropdownList:
											DropDownList lstTemp = (DropDownList)this.tblCustomFields.FindControl(String.Format("cf{0}",fieldID));
											fieldValue = lstTemp.SelectedItem.Value;
											break;
									}

									rcf.WriteCustomFieldValue(fieldID,ticketQueueID,fieldValue);
									if (systemData.IncludeCustomFieldsInEmail)
									{
										// Name and value are HTML-encoded into a table row that
										// later fills the [custom_fields] placeholder unchanged.
										customFields.AppendFormat("<tr><td width=\"150\">{0}</td><td>{1}</td>",
											HttpUtility.HtmlEncode(Common.GetDataRowString(row,"fieldName")),
											HttpUtility.HtmlEncode(fieldValue));
									}
								}

								// The modal closes before any notification work, so a mail failure
								// does not leave it open.
								CloseModal("newRecord"); 
								// Notifications go only for new requests that are not
								// self-assigned and only when an SMTP server is set, for Work
								// queues or when queue email or user SMS is enabled.
								if ((queueType == QueueType.Work || systemData.SendQueueUpdateEmail || systemData.SendSMSToUsers)
									&& !systemData.SmtpServer.Equals("") && !prevIdentified && !assignToMe.Checked)
								{
									UserModel user = null;
									
									RLMQueue rQueue = new RLMQueue();
									rQueue.PrimaryConnect = this.dbConnector.GetConnectionString();

									string customerName="";

									// Masking keeps the first letter: "Smith" becomes "S****"; a
									// one-letter or empty last name is left as is.
									if (this.systemData.MaskCustNameEmails)
									{
										// mask the customer's last name
										string tempLastName="";
										int lNameLength = cust.LastName.Length;
										if (lNameLength > 1)
										{
											tempLastName = String.Format("{0}{1}",cust.LastName.Substring(0,1),new String('*',lNameLength-1));
										}
										else
										{
											tempLastName = cust.LastName;
										}
										customerName = String.Format("{0} {1}",cust.FirstName,tempLastName);
									}
									else
									{
										customerName = String.Format("{0} {1}",cust.FirstName,cust.LastName);
									}

									int serviceID = Convert.ToInt32(lstService.SelectedItem.Value);
									string[]  emailList = null;
									// A service's own email list replaces the members' addresses
									// for email, though members still get SMS.
									if (serviceID > 0)
									{
										RService rs = new RService();
										rs.PrimaryConnect = this.dbConnector.GetConnectionString();
										ServiceDS serviceDS = rs.GetService(serviceID);
										if (serviceDS.EmailList != null)
										{
											emailList = serviceDS.EmailList; 

										}
									}

									DataView dvUsers=null;
									// Requested user 0 means any available user, so all active
									// queue members (status 1) are candidates; otherwise only the
									// requested user is loaded.
									if (sr.RequestedUserID==0)
									{
										dvUsers = rQueue.GetQueueMembers(queueID).DefaultView;
										dvUsers.RowFilter = "status = 1";
									}
									else
									{
										RUser rUser = new RUser();
										rUser.PrimaryConnect = this.dbConnector.GetConnectionString();
										user = rUser.GetUser(sr.RequestedUserID);  
									}

							
									

									if (dvUsers!=null || user!=null)
									{
										// reason for visit
										if (Convert.ToInt32(lstService.SelectedItem.Value)==-1)
										{
											service = otherService.Text;
										}
										else
										{
											service = lstService.SelectedItem.Text;
										}

										// comments
										string comments = notes.Text;
										// Empty notes show as "None" in the message.
										if (comments.Equals(""))
										{
											comments = "None";
										}
										string emailBody="";
										// Lobby queues use the check-in template and Work queues
										// the work-request one; user-entered values are
										// HTML-encoded before they replace the placeholders.
										if (queueType== QueueType.Lobby)
										{
											emailBody =appCode.HTMLTemplate.GetHTMLFile(appCode.HTMLFileType.CheckInNotification,this.Context);
										}
										else
										{
											emailBody =appCode.HTMLTemplate.GetHTMLFile(appCode.HTMLFileType.WorkRequestNotification,this.Context);
										}
										emailBody = emailBody.Replace("[queue_name]",HttpUtility.HtmlEncode(lstQueue.SelectedItem.Text));
										emailBody = emailBody.Replace("[person_descriptor]",this.systemData.PersonDescriptor);
										emailBody = emailBody.Replace("[customer_name]",HttpUtility.HtmlEncode(customerName));
										emailBody = emailBody.Replace("[checkin_time]",sr.TimeIn.ToString());
										emailBody = emailBody.Replace("[reason_for_visit]",HttpUtility.HtmlEncode(service));
										emailBody = emailBody.Replace("[requested_employee]",HttpUtility.HtmlEncode(requestedUser.SelectedItem.Text));
										emailBody = emailBody.Replace("[comments]",HttpUtility.HtmlEncode(comments));
										emailBody = emailBody.Replace("[custom_fields]",customFields.ToString());

										ArrayList smsRecipients = new ArrayList();
										ArrayList emailRecipients = new ArrayList();
										if (sr.RequestedUserID == 0)
										{
											// this is for any available user

											// - Adding support for "Failover on Max Requests User Limit"
											int activeCount=0;
											RServiceRequest rServiceRequest=new RServiceRequest();
											rServiceRequest.PrimaryConnect = this.dbConnector.GetConnectionString();
											// The count of active lobby requests in this queue at
											// local time is the threshold input for every member
											// below.
											activeCount = rServiceRequest.GetActiveQueueCount(sr.QueueID,GetLocalDateTime(),RequestStatusType.Lobby);

											foreach (DataRowView drv in dvUsers)
											{
												string mobileNum = Common.GetDataRowString(drv,"mobileNumber");
												string carrier = Common.GetDataRowString(drv,"mobileCarrier");
												string carrierEmailDomain="";
												//Check to see if there we have a JSON object
												if (RBase.IsJSON(carrier))
												{
													System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
													GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.ExtendedUserDataModel uservalue = js.Deserialize<GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.ExtendedUserDataModel>(carrier);
													carrierEmailDomain = uservalue.MobileCarrier;
												}

												string email = Common.GetDataRowString(drv,"email");

												bool canNotify=true;		// default setting

												// Based on the provided user level, compare the provided counts and determine whether or not we should notify
												if (systemData.NotificationCountSupervisor > 0 || systemData.NotificationCountUser > 0)
												{
													UserLevelType userLevel = Common.GetEnumeratedTypeValue<UserLevelType>(Common.GetDataRowString(drv,"userLevel"));
													if (userLevel == UserLevelType.User && systemData.NotificationCountUser > 0)
													{
														if (activeCount < systemData.NotificationCountUser)
														{
															canNotify = false;
														}
													}
													else if ((userLevel == UserLevelType.Admin || sessionUser.UserDS.UserLevel == UserLevelType.Utilities
														|| userLevel == UserLevelType.Supervisor) && systemData.NotificationCountSupervisor > 0)
													{
														if (activeCount < systemData.NotificationCountSupervisor)
														{
															canNotify = false;
														}
													}
												}

												if (!String.IsNullOrEmpty(mobileNum) && !String.IsNullOrEmpty(carrierEmailDomain))
												{
													// Separators are stripped, so "(555) 123-4567"
													// becomes "5551234567" and the address becomes that
													// number at the carrier domain.
													string phoneNum = mobileNum.Replace("-","");
													phoneNum = phoneNum.Replace("(","");
													phoneNum = phoneNum.Replace(")","");
													phoneNum = phoneNum.Replace(" ","");
													phoneNum = phoneNum.Replace(".","");
													if (canNotify)
													{
														smsRecipients.Add(String.Format("{0}@{1}",phoneNum,carrierEmailDomain));
													}
												}

												// Member emails are collected only when the service
												// has no email list, and only for members who passed
												// the threshold.
												if (emailList==null)
												{
													if (canNotify)
													{
														if (!String.IsNullOrEmpty(email))
														{
															emailRecipients.Add(email);
														}
													}
												}
											}

											// The service list is added once, after the member
											// loop, skipping blank entries.
											if (emailList!=null)
											{
												foreach (string email in emailList)
												{
													if (!String.IsNullOrEmpty(email))
													{
														emailRecipients.Add(email);
													}
												}
											}
										}
										else
										{
											// A directly requested user is always notified when
											// they have contact data; no threshold check applies.
											if (!String.IsNullOrEmpty(user.MobileNumber) && !String.IsNullOrEmpty(user.MobileCarrier))
											{
												string phoneNum = user.MobileNumber.Replace("-","");
												phoneNum = phoneNum.Replace("(","");
												phoneNum = phoneNum.Replace(")","");
												phoneNum = phoneNum.Replace(" ","");
												phoneNum = phoneNum.Replace(".","");
												smsRecipients.Add(String.Format("{0}@{1}",phoneNum,user.MobileCarrier));
											}

											if (!String.IsNullOrEmpty(user.Email))
											{
												emailRecipients.Add(user.Email);
											}
										}

										// The subject depends on the queue type and on whether
										// this is a new request or an edit.
										string subject = "";
										if (queueType == QueueType.Lobby)
										{
											if (!prevIdentified)
											{
												subject = String.Format("Check-In Notification:  {0} has checked into {1}",customerName, lstQueue.SelectedItem.Text);
											}
											else
											{
												subject = String.Format("Check-In Notification UPDATED for {0}",customerName);
											}
										}
										else
										{
											if (!prevIdentified)
											{
												subject = String.Format("New work queue ticket has been created for {0}",customerName);
											}
											else
											{
												subject = String.Format("Work queue ticket for {0} has been updated",customerName);
											}
										}

										//--- Check to see if we have anything to write for the subject -----
										LookupTable lut = new LookupTable();
										lut.PrimaryConnect = this.dbConnector.GetConnectionString();
										// When the "checkin" lookup entry exists with text, it
										// replaces the subject; its [customer_name] uses the
										// unmasked full name.
										LookupTableModel eventItem = lut.GetItem(LUTTableID.CustomEventNotificationMessage,"checkin");
										if (eventItem.LutItemID > 0 && !String.IsNullOrEmpty(eventItem.ExtDesc))
										{
											subject = eventItem.ExtDesc;
											subject = subject.Replace("[customer_name]",String.Format("{0} {1}",cust.FirstName,cust.LastName));
											subject = subject.Replace("[queue_name]",lstQueue.SelectedItem.Text);
											subject = subject.Replace("[service]",service);
										}

										// Send the email notifications
										// Only new check-ins are triggering email notifications
										
										if (emailRecipients.Count > 0 && systemData.SendQueueUpdateEmail && queueType==QueueType.Lobby)
										{
											try
											{
												AsyncMailManager asyncMail = new AsyncMailManager();
												asyncMail.Recipients = emailRecipients;
												asyncMail.Subject = subject;
												asyncMail.Body = emailBody.ToString();
												asyncMail.FriendlyName = "LobbyCentral";
												asyncMail.SendAsHTML = true;
												asyncMail.DBConnector = this.dbConnector;
												// Sending runs on a new thread given to the mail
												// manager, so the page does not wait; this catch
												// sees only errors from starting the thread, not
												// from the send itself.
												Thread emailThread = new Thread(new ThreadStart(asyncMail.SendMail));
												asyncMail.ProcessingThread = emailThread;
												emailThread.Start();
											}
											catch (Exception ex)
											{
												log.ErrorFormat("Send email error {0}",ex);
											}
										}

										// Send email if set to do so.
										if (emailRecipients.Count > 0 && systemData.SendWorkTicketNotification && queueType == QueueType.Work)
										{
											try
											{
												AsyncMailManager asyncMail = new AsyncMailManager();
												asyncMail.Recipients = emailRecipients;
												asyncMail.Subject = subject;
												asyncMail.Body = emailBody.ToString();
												asyncMail.FriendlyName = "LobbyCentral";
												asyncMail.SendAsHTML = true;
												asyncMail.DBConnector = this.dbConnector;
												Thread emailThread = new Thread(new ThreadStart(asyncMail.SendMail));
												asyncMail.ProcessingThread = emailThread;
												emailThread.Start();
											}
											catch (Exception ex)
											{
												log.ErrorFormat("Send email error {0}",ex);
											}
										}

										//We only send the mobile numbers if it is a "checkin" only, if it is a ticket do not send
										//record with a length greater than zero
										if (queueType == QueueType.Lobby && smsRecipients.Count > 0 && systemData.SendSMSToUsers)
										{
											try
											{
												// With all three Twilio settings present the SMS
												// helper is used; otherwise plain-text mail with an
												// empty subject goes to the carrier-domain
												// addresses.
												if (!String.IsNullOrEmpty(systemData.TwilioPhoneNumber) && !String.IsNullOrEmpty(systemData.TwilioAccountSID) && !String.IsNullOrEmpty(systemData.TwilioToken))
												{
													string messageBody = String.Format("{0} {1} has checked into {2}",cust.FirstName,cust.LastName,lstQueue.SelectedItem.Text);
													this.SendTwilioSMS(messageBody,smsRecipients,systemData.TwilioPhoneNumber,systemData.TwilioAccountSID,systemData.TwilioToken);
												}
												else
												{
													AsyncMailManager asyncMail = new AsyncMailManager();
													asyncMail.Recipients = smsRecipients;
													asyncMail.Subject = "";
													asyncMail.Body = String.Format("{0} {1} has checked into {2}",cust.FirstName,cust.LastName,lstQueue.SelectedItem.Text);
													asyncMail.FriendlyName = "LobbyCentral";
													asyncMail.SendAsHTML = false;
													asyncMail.DBConnector = this.dbConnector;
													Thread emailThread = new Thread(new ThreadStart(asyncMail.SendMail));
													asyncMail.ProcessingThread = emailThread;
													emailThread.Start();
												}
											}
											catch (Exception ex)
											{
												log.ErrorFormat("SMS Error {0}",ex);
											}
										}
									}
								}
								
								if (requestMode.Equals("inservice"))
								{
									// An in-service entry with no ticket gets a new Start ticket
									// tied to the request and its queue, with TimeOut unset.
									if (activeRequest.RequestTicketDS==null)
									{
										activeRequest.RequestTicketDS = new RequestTicketDS();
										activeRequest.RequestTicketDS.RequestID = activeRequest.RequestDS.RequestID;
										activeRequest.RequestTicketDS.TicketAction=TicketActionType.Start;
										activeRequest.RequestTicketDS.QueueID = activeRequest.RequestDS.QueueID;
										activeRequest.RequestTicketDS.Comments = "";
										activeRequest.RequestTicketDS.TimeOut =new DateTime(1900,1,1);
									}
									activeRequest.RequestTicketDS.UserID = Convert.ToInt32(InServiceUser.SelectedItem.Value);
	
									DateTime temp1 = Convert.ToDateTime(InServiceDateSeen.Text);
									DateTime temp2 = Convert.ToDateTime(InServiceTimeSeen.Text);
									// The date comes from the date box and the hour and minute
									// from the time box, with seconds set to zero.
									activeRequest.RequestTicketDS.TimeSeen = new DateTime(temp1.Year,temp1.Month,temp1.Day,temp2.Hour,temp2.Minute,0);
	
									activeRequest.RequestTicketDS.UserID = Convert.ToInt32(InServiceUser.SelectedItem.Value);

									// Completed sets the ticket TimeOut and the service end to the
									// same value and ends the ticket; Working leaves the times as
									// they are.
									switch(requestStatus)
									{
										case RequestStatusType.Completed:
											DateTime temp3 = Convert.ToDateTime(InServiceDateOut.Text);
											DateTime temp4 = Convert.ToDateTime(InServiceTimeOut.Text);
											activeRequest.RequestTicketDS.TimeOut = new DateTime(temp3.Year,temp3.Month,temp3.Day,temp4.Hour,temp4.Minute,0);
											activeRequest.RequestTicketDS.TicketAction=TicketActionType.End;
											activeRequest.ServiceTicketDS.TimeEnd= new DateTime(temp3.Year,temp3.Month,temp3.Day,temp4.Hour,temp4.Minute,0);
											break;
										case RequestStatusType.Working:
											break;
									}

									RRequestTicket rrt = new RRequestTicket();
										rrt.PrimaryConnect = this.dbConnector.GetConnectionString();
									// The ticket is written first, then the service data on the
									// active request.
									rrt.WriteRequestTicket(activeRequest.RequestTicketDS);

									// save the service data in this case
									RServiceRequest rsr = new RServiceRequest();
									rsr.PrimaryConnect = this.dbConnector.GetConnectionString();
									rsr.WriteRequestService(activeRequest.ServiceTicketDS);
								}
								

								if (assignToMe.Checked)
								{
									// The current user takes the new request; if it was removed or
									// taken meanwhile, the queues reload and an error is shown.
									bool success = GetSelectedRequest(ticketQueueID,false,false,false);
									if (success==false)
									{
										ShowDialogBox("Error","Could not take the selected request either because it was removed or taken by another agent");
										LoadUserQueues(currentQueueID);
										LoadServiceRequests(currentQueueID,this.lstPending.PageIndex);
									}
									else
									{
										LoadActiveRequestDetails();
										RunJQueryScript("showWorkRequest");
									}
								}
								else
								{
									string message="";
									// Walk-in, in-service and call modes use queue wording; any
									// other mode is treated as an appointment.
									if (requestMode.Equals("walk-in") || requestMode.Equals("inservice") || requestMode.Equals("call"))
									{
										message = "Request has been added to the queue.";
										if (prevIdentified)
										{
											message = "Request has been updated.";
										}
									}
									else
									{
										message = "Appointment has been created";
										if (prevIdentified)
										{
											message = "Appointment has been updated";
										}
									}
									ShowActionMessage(message, queueType);
								}

								// Lobby queues refresh now; Work queues are flagged for refresh.
								if (queueType == QueueType.Lobby)
								{
									RefreshQueues();
								}
								else
								{
									ShouldRefreshWorkQueues();
								}

								ResetRequestForm();
							}
							else
							{
								ShowDialogBox("Error","Unabled to create the request.  The system failed to save the request.");
							}
						}
						else
						{
							ShowDialogBox("Error","Unable to create the request.  The customer ID is missing or invalid.");
						}
					}
				}
				else
				{
					ShowDialogBox("Invalid Scheduled Time","You cannot schedule an appointment with a past date or time.  Please correct the information and submit your request again.");
				}
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
			finally
			{
				this.UnblockUI();
			}
		}
	}
}
