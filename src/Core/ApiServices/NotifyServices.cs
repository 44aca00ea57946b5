/*
 * Works with the notification endpoints of the API: it loads, creates, edits and sends
 * notifications, reads send history, and posts a recipient's answer or read mark. Every call first
 * runs SetToken on the HttpClient inherited from ApiBase, and most also check
 * RequestCurrentNetworkState and pass the status code to ChechSession. The list reads have an
 * offline path. Online, the JSON body of any reply that is not a 500 is stored in App.Database
 * under a TypeResponse key. Offline, that same key is read back before deserializing with
 * jsonSerializerSettings. Failures surface as an empty or default result, as false with
 * Settings.HasErrorService and MessageErrorservice set, or as exceptions for the answer and read
 * actions.
 */
using Newtonsoft.Json;
using zenvevan.Models;
using zenvevan.Models.ApiServices;
using zenvevan.Models.Constants;
using zenvevan.Core.Helpers;
using zenvevan.Core.ApiServices.Base;
using zenvevan.Data;
using zenvevan.Resources;
using zenvevan.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using zenvevan.Models.Notify;

namespace zenvevan.Core.ApiServices
{
    /// <summary>
    /// Notification services class
    /// </summary>
    public class NotifyServices : ApiBase
    {
        #region Constructor
        public NotifyServices()
            : base(ApiConstants.urlBase)
        { }
        #endregion

        #region PublicMethod
        /// <summary>
        /// Gets the notify by code asynchronous.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        public async Task<NotificationCreateViewModel> GetNotificationByCodeAsync(string code)
        {
            try
            {
                NotificationCreateViewModel notification = new NotificationCreateViewModel();
                SetToken();
                // No network or status check is made here. An error body goes straight to
                // deserialization, and any resulting exception ends in the catch, which returns a
                // fresh view model with default values.
                var response = await Client.GetAsync(GetUrlApi($"/notification/" + code)).ConfigureAwait(false);
                var jsonList = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var result = JsonConvert.DeserializeObject<Notification>(jsonList, jsonSerializerSettings);
                notification.IdNotification = result.Id;
                notification.Code = result.Code;
                // Title and Message are written through their Value members, so those objects must
                // already exist on the new view model. Otherwise this throws and the default view
                // model is returned.
                notification.Title.Value = result.Title;
                notification.Message.Value = result.Message;
                notification.WithResponse = result.WithResponse;
                // Only the first attached document is used: its FileUrl and Id fill the image
                // fields. With no documents, the URL is empty and the id is 0.
                notification.ImageUrl = (result.DocumentList != null && result.DocumentList.Count > 0) ? result.DocumentList.First().FileUrl : string.Empty;
                notification.DocumentImageId = (result.DocumentList != null && result.DocumentList.Count > 0) ? result.DocumentList.First().Id : 0;
                notification.HasImageToUpload = false;
                return notification;
            }
            catch
            {
                return new NotificationCreateViewModel();
            }
        }

        /// <summary>
        /// A groupId of 0 or below asks for the history across all groups. A positive id adds a
        /// GroupId filter to the query.
        /// </summary>
        public async Task<List<LogNotificationViewModel>> GetNotificationHistoryByCodeAsync(string code, DateTime from, DateTime to, int groupId=0)
        {
            try
            {
                // The start is cut back to the beginning of its local day before conversion to
                // UTC, but the end keeps its time of day. For example, a from value at 15:30
                // becomes local midnight of that day in UTC, while a to value at 15:30 stays
                // 15:30, converted to UTC.
                DateTime dateFrom = from.Date.ToUniversalTime();
                DateTime dateTo = to.ToUniversalTime();
                string UrlServices = string.Empty;
                if (groupId > 0)
                {
                    // The :s format writes the sortable pattern yyyy-MM-ddTHH:mm:ss with no
                    // offset, so the server receives the UTC values without a zone marker.
                    UrlServices= string.Format("notificationssends/{0}/history?dateFrom={1:s}&dateTo={2:s}&GroupId={3}", code, dateFrom, dateTo,groupId);
                }
                else
                {
                    UrlServices = string.Format("/notificationssends/{0}/history?dateFrom={1:s}&dateTo={2:s}", code, dateFrom, dateTo);
                }
                List<LogNotificationViewModel> notifications = new List<LogNotificationViewModel>();
                string jsonListNotifications = string.Empty;
                // Online, the body is cached under GetNotificationHistoryByCodeAsync. Offline, the
                // last cached body for that key is used whatever code, range or group was asked
                // for. The date filter below still narrows it to the requested range.
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi(UrlServices)).ConfigureAwait(false);
                    // ChechSession sees every status code before the 500 check, so session
                    // handling also runs for error responses.
                    ChechSession(response.StatusCode);
                    // A 500 stores the server's message in Settings for the UI and throws, which
                    // the catch turns into an empty list. Other error codes continue on to
                    // deserialization.
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        Settings.HasErrorService = true;
                        Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new System.Exception();
                    }
                    jsonListNotifications = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    await App.Database.SaveJsonResponseAsync(jsonListNotifications, TypeResponse.GetNotificationHistoryByCodeAsync).ConfigureAwait(false);
                }
                else
                {
                    // If reading the cached entry fails, the exception is caught and an empty
                    // history is returned.
                    JsonResponsesTable response = await App.Database.GetResponseAsync(TypeResponse.GetNotificationHistoryByCodeAsync).ConfigureAwait(false);
                    jsonListNotifications = response.JsonResponse;
                }
                // A null or empty deserialization result leaves resultMin empty, giving an empty
                // history.
                List<NotificationSendUser> result = JsonConvert.DeserializeObject<List<NotificationSendUser>>(jsonListNotifications, jsonSerializerSettings);
                var resultMin = new List<NotificationSendUser>();
                if (result != null && result.Count > 0)
                {
                    // Keeps only entries whose UTC date falls between the UTC start and end of the
                    // requested range.
                    resultMin.AddRange(result.FindAll(notification => notification.Date.ToUniversalTime() >= dateFrom && notification.Date.ToUniversalTime() <= dateTo));
                }
                // Each entry is mapped for display, with the placeholder photo when the user has
                // none. An entry with a null User throws and empties the whole result. The list is
                // ordered by StringReadDate descending.
                var history = resultMin.Select(l => new LogNotificationViewModel
                {
                    Id = l.Id,
                    Date = l.Date,
                    Response = l.Response,
                    UserName = l.User.FullName,
                    ProfilePicUrl = (string.IsNullOrEmpty(l.User.ProfilePhotoUrl)) ? ApiConstants.NoPic : l.User.ProfilePhotoUrl,//no pic
                    Detail = l.Message,
                    ReadDate = l.ReadDate
                }).OrderByDescending(l => l.StringReadDate).ToList();
                return history;
            }
            catch
            {
                return new List<LogNotificationViewModel>();
            }
        }
        /// <summary>
        /// Gets the notifications asynchronous.
        /// </summary>
        /// <returns></returns>
        public async Task<List<NotificationViewModel>> GetNotificationsAsync()
        {
            try
            {
                string jsonListNotifications = string.Empty;
                List<Notification> notifications = new List<Notification>();
                // Follows the same online/offline pattern as the history call, cached under
                // GetNotificationsAsync. The cached copy is replaced only by an online reply.
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"/client/{Settings.IdClient}/notifications")).ConfigureAwait(false);
                    ChechSession(response.StatusCode);
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        Settings.HasErrorService = true;
                        Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new System.Exception();
                    }
                    jsonListNotifications = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    await App.Database.SaveJsonResponseAsync(jsonListNotifications,TypeResponse.GetNotificationsAsync).ConfigureAwait(false);
                }
                else
                {
                    JsonResponsesTable response = await App.Database.GetResponseAsync(TypeResponse.GetNotificationsAsync).ConfigureAwait(false);
                    jsonListNotifications = response.JsonResponse;
                }
                // A null result throws at Select. That case, and the 500 throw above, both end in
                // the catch, which returns an empty list.
                List<Notification> result = JsonConvert.DeserializeObject<List<Notification>>(jsonListNotifications, jsonSerializerSettings);
                List<NotificationViewModel> notificationsViewModel = new List<NotificationViewModel>();
                return result.Select(n => new NotificationViewModel
                {
                    Id=n.Id,
                    Title = n.Title,
                    Message = n.Message,
                    SendDate = n.SentDate,
                    Image = n.DocumentList != null ? (n.DocumentList.Select(d => d.FileUrl).ToList()) : new List<string>(),
                    Code=n.Code,
                    CreationDate=n.CreationDate,
                    HasImage = n.DocumentList != null ? n.DocumentList.Count>0 : false,
                    HasResponse=n.WithResponse
                }).ToList();
            }
            catch
            {
                return new List<NotificationViewModel>();
            }

        }
        /// <summary>
        /// Gets the sent notifications asynchronous.
        /// </summary>
        /// <returns></returns>
        public async Task<List<NotificationViewModel>> GetSentNotificationsAsync()
        {
            // Unlike the reads above, this method has no try/catch. A failing request, a 500, a
            // cache read failure or a null deserialization result all reach the caller as
            // exceptions.
            string jsonListNotifications = string.Empty;
            List<NotificationSend> notifications = new List<NotificationSend>();
            if (RequestCurrentNetworkState())
            {
                SetToken();
                // This request omits ConfigureAwait(false), so its continuation resumes on the
                // calling context.
                var response = await Client.GetAsync(GetUrlApi($"/client/{Settings.IdClient}/notificationssends"));
                ChechSession(response.StatusCode);
                if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    Settings.HasErrorService = true;
                    Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new System.Exception();
                }
                jsonListNotifications = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                await App.Database.SaveJsonResponseAsync(jsonListNotifications, TypeResponse.GetSentNotificationsAsync).ConfigureAwait(false);


            }
            else
            {
                JsonResponsesTable response = await App.Database.GetResponseAsync(TypeResponse.GetSentNotificationsAsync);
                jsonListNotifications = response.JsonResponse;
            }
            List<NotificationSend> result = JsonConvert.DeserializeObject<List<NotificationSend>>(jsonListNotifications, jsonSerializerSettings);
            List<NotificationViewModel> notificationsViewModel = new List<NotificationViewModel>();
            // CreationDate is taken from the nested Notification, so a send without one throws.
            // Results are ordered newest-sent first.
            return result.Select(n => new NotificationViewModel
            {
                Id = n.Id,
                Title = n.Title,
                Message = n.Message,
                SendDate = n.SentDate,
                Image = n.DocumentList!=null ? (n.DocumentList.Select(d=>d.FileUrl).ToList()): new List<string>(),
                Code = n.Code,
                CreationDate = n.Notification.CreationDate,
                HasImage= n.DocumentList!=null?(n.DocumentList.Count > 0):false
            }).OrderByDescending(n=>n.SendDate).ToList();
        }

        /// <summary>
        /// Saves the notification asynchronous.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="documents">The documents.</param>
        /// <returns></returns>
        public async Task<bool> SaveNotificationAsync(string title, string message, bool withResponse, List<Document> documents)
        {
            try
            {
                // Offline, no request is attempted: the offlineMode text is placed in Settings for
                // display, and false is returned.
                if (RequestCurrentNetworkState())
                {
                    // The constructor receives the current user and client ids from Settings. Only
                    // the content fields are set, and no Id or Code.
                    Models.Notify.Notification notification = new Models.Notify.Notification(Settings.IdUser, Settings.IdClient)
                    {
                        Title = title,
                        Message = message,
                        WithResponse = withResponse,
                        DocumentList = documents
                     };
                    SetToken();
                    var response = await Client.PostAsync(GetUrlApi("notification"), GetContent(notification)).ConfigureAwait(false);
                    ChechSession(response.StatusCode);
                    // Only 200 counts as success. A 201 or 204 returns false without setting an
                    // error, and only a 500 records the server's message.
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        default:
                            return false;
                    }
                }
                else
                {
                    Settings.HasErrorService = true;
                    Settings.MessageErrorservice = AppResources.offlineMode;
                    return false;
                }
            }
            catch
            {
                // An exception, such as a failed connection, returns false and leaves Settings
                // unchanged.
                return false;
            }
        }
        /// <summary>
        /// Updates the notification asynchronous.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="code">The code.</param>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="documents">The documents.</param>
        /// <returns></returns>
        public async Task<bool> UpdateNotificationAsync(int id, string code, string title, string message,bool withResponse, List<Document> documents)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    // Id and Code identify the existing notification. The id is also sent in the
                    // query string of the PUT.
                    Models.Notify.Notification notification = new Models.Notify.Notification(Settings.IdUser, Settings.IdClient)
                    {
                        Id = id,
                        Code = code,
                        Title = title,
                        Message = message,
                        WithResponse=withResponse,
                        DocumentList = documents
                    };
                    SetToken();
                    var response = await Client.PutAsync(GetUrlApi($"notification?id={id}"), GetContent(notification)).ConfigureAwait(false);
                    ChechSession(response.StatusCode);
                    // Same outcome rules as SaveNotificationAsync: only 200 is success, and only a
                    // 500 stores the server's message.
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        default:
                            return false;
                    }
                }
                else
                {
                    Settings.HasErrorService = true;
                    Settings.MessageErrorservice = AppResources.offlineMode;
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Updates the notification asynchronous.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public async Task<bool> UpdateNotificationAsync(NotificationCreateViewModel model)
        {
            try
            {
                // This overload skips the network check and error reporting. Any 2xx status is
                // success; any other status, or an exception, returns false with Settings
                // untouched.
                SetToken();
                var response = await Client.PutAsync(GetUrlApi($"notification/{model.IdNotification}"), GetContent(model)).ConfigureAwait(false);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the notification asynchronous.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="sendTo">The send to.</param>
        /// <param name="sendMethod">The send method.</param>
        /// <param name="users">The users.</param>
        /// <param name="groups">The groups.</param>
        /// <returns></returns>
        public async Task<bool> SendNotificationAsync(string code, SendTo sendTo, SendMethod sendMethod, List<int> users, List<int> groups)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    NotificationSendRequest sendModel = new NotificationSendRequest
                    {
                        GroupList = new List<zenvevan.Models.Users.Group>(),
                        UserList = new List<zenvevan.Models.Users.User>(),
                        SendTo = sendTo,
                        SendMethod = sendMethod,
                    };
                    SetToken();
                    // Groups and users are sent as stubs that carry only their ids. Each group
                    // stub also carries a Client holding only the current client id.
                    var client = new Models.Client { Id = Settings.IdClient };
                    // Empty lists send an empty GroupList or UserList. A null list throws in the
                    // foreach, and the catch reports it as the generic error.
                    foreach (int gr in groups)
                    {
                        sendModel.GroupList.Add(new zenvevan.Models.Users.Group { Id = gr, Client = client });
                    }
                    foreach (int us in users)
                    {
                        sendModel.UserList.Add(new zenvevan.Models.Users.User { Id = us });
                    }
                    var response = await Client.PostAsync(GetUrlApi($"notifications/{code}/send"), GetContent(sendModel)).ConfigureAwait(false);
                    // Any 2xx status is success. On failure the body is read but its text is not
                    // kept, and the generic error message is shown instead of the server's.
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    Settings.HasErrorService = true;
                    Settings.MessageErrorservice = AppResources.MessageGenericError;
                    return false;
                }
                else
                {
                    Settings.HasErrorService = true;
                    Settings.MessageErrorservice = AppResources.offlineMode;
                    return false;
                }
            }
            catch (System.Exception )
            {
                Settings.HasErrorService = true;
                Settings.MessageErrorservice = AppResources.MessageGenericError;
                return false;
            }
        }

        public async Task<List<NotificationHistoryViewModel>> NotificationHistorysAsync(DateTime notificationsDate)
        {
            // Has no catch, so a failing request, a 500 or a null result propagates to the caller.
            string jsonListNotifications = string.Empty;
            List<NotificationHistory> notifications = new List<NotificationHistory>();
            if (RequestCurrentNetworkState())
            {
                SetToken();
                // The requested date is converted to UTC and written with the sortable :s pattern.
                var response = await Client.GetAsync(GetUrlApi($"/user/notificationssends?date={notificationsDate.ToUniversalTime():s}")).ConfigureAwait(false);
                ChechSession(response.StatusCode);
                if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    Settings.HasErrorService = true;
                    Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new System.Exception();
                }
                jsonListNotifications = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Only today's results are cached. Offline therefore returns the last day cached, for
                // any requested date.
                if (notificationsDate.Date.Equals(DateTime.Today))
                {
                    await App.Database.SaveJsonResponseAsync(jsonListNotifications, TypeResponse.NotificationHistorysAsync).ConfigureAwait(false);
                }
            }
            else
            {
                JsonResponsesTable response = await App.Database.GetResponseAsync(TypeResponse.NotificationHistorysAsync).ConfigureAwait(false);
                jsonListNotifications = response.JsonResponse;
            }
            List<NotificationHistory> result = JsonConvert.DeserializeObject<List<NotificationHistory>>(jsonListNotifications, jsonSerializerSettings);
            List<NotificationHistoryViewModel> notificationsViewModel = new List<NotificationHistoryViewModel>();
            return result.Select(n => new NotificationHistoryViewModel
            {
                Id = n.Id,
                Title = string.IsNullOrEmpty(n.Title) ? AppResources.lblTitle : n.Title,
                Message = n.Message,
                HasImage = (!string.IsNullOrEmpty(n.Image)) ? (true): (false),
                ImageUrl = (string.IsNullOrEmpty(n.Image)) ? (string.Empty) : (n.Image),
                Received = n.SendDate,
                HasResponse = n.Response != null,
                Response = n.Response != null && n.Response.Value,
                RequireResponse = n.RequireResponse,
                ActivatedPlan = n.ActivatedPlan,
                Task = n.Task,
                ReadDate = n.ReadDate,
                SendDate=n.SendDate
            }).ToList();
        }

        /// <summary>
        /// Sends the response notification asynchronous.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="responseNotification">if set to <c>true</c> [response notification].</param>
        /// <returns></returns>
        public async Task SendResponseNotificationAsync(int id, bool responseNotification)
        {
            try
            {
                // Offline raises InternetExceptionException. The first catch rethrows it
                // unchanged, so callers can tell it apart from service errors.
                if (!RequestCurrentNetworkState())
                {
                    throw new InternetExceptionException();
                }
                // The body carries only the boolean answer; the send record is identified by the
                // id in the URL.
                var notificationResponse = new NotificationResponseRequest
                {
                    Response = responseNotification
                };
                SetToken();
                var response = await Client.PostAsync(GetUrlApi($"notificationssends/{id}/response"),
                    GetContent(notificationResponse)).ConfigureAwait(false);
                ChechSession(response.StatusCode);
                // On a status outside 2xx, ProcessErrorResponse handles the reply. If it throws,
                // the second catch wraps that exception.
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessErrorResponse(response);
                }
                return;
            }
            catch (InternetExceptionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NotifyServicesException(ex);
            }
        }
        /// <summary>
        /// Marks the notification as read asynchronous.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public async Task MarkNotificationAsReadAsync(int id)
        {
            try
            {
                if (!RequestCurrentNetworkState())
                {
                    throw new InternetExceptionException();
                }
                SetToken();
                // The read mark is a POST with no body; the id in the path names the send record.
                var response = await Client.PostAsync(GetUrlApi($"notificationssends/{id}/read"),
                     null).ConfigureAwait(false);
                ChechSession(response.StatusCode);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessErrorResponse(response);
                }
                return;
            }
            catch (InternetExceptionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NotifyServicesException(ex);
            }
        }
        #endregion
    }
    /// <seealso cref="zenvevan.Core.ApiServices.Base.BaseServicesException" />
    public class NotifyServicesException : BaseServicesException
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyServicesException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
        public NotifyServicesException(Exception innerException) : base(innerException)
        {
        }
        #endregion
    }
}
