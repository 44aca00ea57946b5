/*
 * Wraps the server's task endpoints for active tasks, planned tasks, their history, documents,
 * users and groups, state changes and repetition. Each read method first checks
 * RequestCurrentNetworkState. When it is true, the method calls SetToken, sends the GET, passes
 * the status to ChechSession, stores the raw JSON through App.Database and then parses it. When it
 * is false, the method parses the JSON last stored under the same key, so reads still work from
 * the previous fetch. Write methods send only when online, and they report failure by returning
 * false while leaving an error flag and message in the shared Settings for the caller to read.
 */
using Newtonsoft.Json;
using zenvevan.Core.ApiServices.Base;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Models.Business;
using zenvevan.Models.Constants;
using zenvevan.Models.Users;
using zenvevan.Resources;
using zenvevan.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace zenvevan.Core.ApiServices
{
    /// <summary>
    /// Declares no fields. Calls share only two things: the Settings error flags they write, which
    /// nothing in this class ever resets, and the App.Database response cache that the read methods
    /// fill and read back.
    /// </summary>
    public class TaskServices : ApiBase
    {
        /// <summary>
        /// Passes ApiConstants.urlBase to the ApiBase constructor and sets up nothing else. Every
        /// method relies on members it does not declare, such as Client, SetToken, ChechSession,
        /// GetUrlApi, GetContent and jsonSerializerSettings.
        /// </summary>
        public TaskServices() : base(ApiConstants.urlBase)
        {
        }

        /// <summary>
        /// para obtener tareas activas -- repetitivas
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<T> GetTaskById<T>(int id) where T : ActiveTaskViewModel, new()
        {
            // This is the generic form of the active-task read. T must derive from
            // ActiveTaskViewModel and have a parameterless constructor, so a caller can receive a
            // subclass with the same fields filled. Any failure inside this try, including a parse
            // error or a null user or group list, is rethrown as TaskServicesException.
            try
            {
                // This placeholder is always replaced by the deserialized task below. It only
                // gives the variable a value before the branches run.
                TaskModel fullTask = new TaskModel();
                string jsonTask = string.Empty;
                // When RequestCurrentNetworkState is true, the server is asked. Otherwise the JSON
                // saved by the last successful online call for this id is used, so the result
                // reflects the server as it was at that moment.
                if (RequestCurrentNetworkState())
                {
                    // SetToken is called before every request in this class, right ahead of
                    // building the URL and sending.
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"tasks/{id}/"));
                    // Only ChechSession sees the status here. After it returns, the body is read
                    // and cached whatever the code was.
                    ChechSession(response.StatusCode);
                    jsonTask = await response.Content.ReadAsStringAsync();
                    // The raw body is saved under (id, 0) before it is parsed. Both GetTaskById
                    // overloads and GetUsersTaskById write this same entry, so any of them
                    // refreshes what the others read offline.
                    await App.Database.SaveJsonResponseTaskAsync(jsonTask, 0, id);
                }
                else
                {
                    // If this lookup yields null, reading JsonResponse throws, and the catch below
                    // turns that into a TaskServicesException.
                    var resp = await App.Database.GetResponseByIdTaskAsync(id, 0);
                    jsonTask = resp.JsonResponse;
                }
                // jsonSerializerSettings is not declared in this class. It governs how the task
                // JSON maps onto TaskModel's properties.
                fullTask = JsonConvert.DeserializeObject<TaskModel>(jsonTask, jsonSerializerSettings);
                var docs = new List<Document>();
                // A missing DocumentList is replaced by an empty list, so the view model's
                // DocumentList is never null.
                if (fullTask.DocumentList != null)
                {
                    docs = fullTask.DocumentList;
                }

                // lat and lng hold values parsed from the Coordinates string. They are read only
                // for an axis whose Latitude or Longitude is null; otherwise they stay 0.
                double lat = 0, lng = 0;
                bool hasLocation = false;
                // The Coordinates string is parsed only when both numeric fields are null. If
                // either field is set, the else branch marks a location, and a missing axis falls
                // back to lat or lng, which are still 0. For example, Latitude 10 with Longitude
                // null gives 10, 0.
                if (fullTask.Latitude == null && fullTask.Longitude == null)
                {
                    try
                    {
                        // Null or empty Coordinates means no location: HasLocation becomes false
                        // and Latitude and Longitude stay 0.
                        if (!string.IsNullOrEmpty(fullTask.Coordinates))
                        {
                            // The string is split on commas. "40.4, -3.7" yields "40.4" and "
                            // -3.7", and NumberStyles.Float accepts the leading space, giving lat
                            // 40.4 and lng -3.7. A string with no comma gives one element, so
                            // location[1] throws and the catch below runs.
                            var location = fullTask.Coordinates.Split(',');
                            // double.TryParse uses the invariant culture, so dot-decimal values
                            // parse the same on every device.
                            if (!double.TryParse(location[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat))
                            {
                                // An unparsable part is replaced by the default for that axis
                                // only. For "abc,-3.7", lat becomes DefaultLatitude, lng becomes
                                // -3.7, and hasLocation stays true.
                                lat = ApiConstants.DefaultLatitude;
                            }
                            if (!double.TryParse(location[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
                            {
                                // TryParse leaves 0 in lng when it fails; this line overwrites
                                // that 0 with the configured default.
                                lng = ApiConstants.DefaultLongitude;
                            }
                            // hasLocation is true whenever both parts existed, even when one or
                            // both values came from the defaults.
                            hasLocation = true;
                        }
                        else
                        {
                            hasLocation = false;
                        }
                    }
                    catch
                    {
                        // Any exception while splitting or parsing, such as a missing second part,
                        // counts as no location rather than failing the whole read.
                        hasLocation = false;
                    }

                }
                else
                {
                    // At least one of Latitude or Longitude is present on this path.
                    hasLocation = true;
                }
                // UserList and GroupList are read without null checks, so JSON that lacks either
                // throws here and surfaces as TaskServicesException. Each user's Name is first
                // name, a space and surname, so "A" and "B" give "A B". An empty photo URL becomes
                // ApiConstants.NoPic. OnTime is fixed at true and TaskCompleted at false. A null,
                // empty or whitespace CompleteTime becomes "00:00:00".
                T at = new T()
                {
                    Id = fullTask.Id,
                    PlanedTaskId = fullTask.PlannedTaskId,
                    Name = fullTask.Title,
                    Description = fullTask.Description,
                    State = fullTask.Status,
                    CompletionTime = fullTask.CompletionTime,
                    IsAutomated = fullTask.AutoActivate,
                    ActivationTime = fullTask.ActivationDate,
                    StartTime = fullTask.InProgressDate,
                    EndTime = fullTask.CompletionDate,
                    IsOverdue = fullTask.IsOverdue,
                    OnTime = true,
                    TotalUsers = fullTask.UserList.Count,
                    AssignedUserList = fullTask.UserList.Select(u => new UserAssignedBaseViewModel
                    {
                        Id = u.Id,
                        Name = u.Name + " " + u.Surname,
                        Phone = u.Phone,
                        ProfilePhotoUrl = string.IsNullOrEmpty(u.ProfilePhotoUrl) ? ApiConstants.NoPic : u.ProfilePhotoUrl,
                        Active = u.Active,
                    }).ToList(),
                    HasLocation = hasLocation,
                    Latitude = fullTask.Latitude != null ? fullTask.Latitude.Value : lat,
                    Longitude = fullTask.Longitude != null ? fullTask.Longitude.Value : lng,
                    Location = fullTask.Location,
                    TaskCompleted = false,
                    DocumentList = docs,
                    TagList = fullTask.TagList,
                    NeedAssistance = fullTask.AssistanceRequired,
                    TotalChatMessages = fullTask.TotalChatMessages,
                    TotalUnreadChatMessages = fullTask.TotalUnreadChatMessages,
                    GroupList = fullTask.GroupList.Select(g => new GroupViewModel
                    {
                        Id = g.Id,
                        GroupName = g.Name,
                    }).ToList(),
                    CompleteTime = string.IsNullOrWhiteSpace(fullTask.CompleteTime) ? "00:00:00" : fullTask.CompleteTime,
                    Repetitive = fullTask.Repetitive,
                    RepeatAt = fullTask.RepeatAt,
                    RepetitiveInstance = fullTask.RepetitiveInstance,
                    Periodicity = fullTask.Periodicity,
                    Schedule = fullTask.Schedule,
                    RepeatEnabled = fullTask.RepeatEnabled
                };
                // TotalUsers equals the number of entries mapped into AssignedUserList, since both
                // come from the same UserList.
                return at;
            }
            catch (Exception ex)
            {
                // The message has the form "GetTaskById:42", with the original exception as the
                // inner exception. Unlike the list readers below, this method lets errors reach
                // the caller.
                throw new TaskServicesException($"{nameof(GetTaskById)}:{id}", ex);
            }
        }

        /// <summary>
        /// para obtener tareas activas
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<ActiveTaskViewModel> GetTaskById(int id)
        {
            // Runs the same steps and mapping as GetTaskById<T>, but always builds a plain
            // ActiveTaskViewModel. A change to either mapping needs the same change in the other
            // for the two to keep matching.
            try
            {
                TaskModel fullTask = new TaskModel();
                string jsonTask = string.Empty;
                // The online and offline choice works exactly as in the generic overload.
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"tasks/{id}/"));
                    ChechSession(response.StatusCode);
                    jsonTask = await response.Content.ReadAsStringAsync();
                    // This writes the same (id, 0) entry as the generic overload, so whichever
                    // overload ran last online decides what both read offline.
                    await App.Database.SaveJsonResponseTaskAsync(jsonTask, 0, id);
                }
                else
                {
                    // With no saved entry for this id, the null result makes the next line throw,
                    // and the caller receives a TaskServicesException.
                    var resp = await App.Database.GetResponseByIdTaskAsync(id, 0);
                    jsonTask = resp.JsonResponse;
                }
               
                fullTask = JsonConvert.DeserializeObject<TaskModel>(jsonTask, jsonSerializerSettings);
                var docs = new List<Document>();
                if (fullTask.DocumentList != null)
                {
                    docs = fullTask.DocumentList;
                }
                double lat = 0, lng = 0;
                bool hasLocation = false;
                // Coordinates is consulted only when both Latitude and Longitude are null, the
                // same rule as in the generic overload.
                if (fullTask.Latitude == null && fullTask.Longitude == null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(fullTask.Coordinates))
                        {
                            var location = fullTask.Coordinates.Split(',');
                            // The invariant-culture parse with per-axis defaults matches the
                            // generic overload. "x,y" with both parts unreadable gives the default
                            // latitude and longitude, and hasLocation is still true.
                            if (!double.TryParse(location[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat))
                            {
                                lat = ApiConstants.DefaultLatitude;
                            }
                            if (!double.TryParse(location[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
                            {
                                lng = ApiConstants.DefaultLongitude;
                            }
                            hasLocation = true;
                        }
                        else
                        {
                            hasLocation = false;
                        }
                    }
                    catch
                    {
                        // A Coordinates value without a comma ends up here, leaving HasLocation
                        // false.
                        hasLocation = false;
                    }

                }
                else
                {
                    hasLocation = true;
                }
                // Field for field, this matches the generic overload's initializer, including the
                // fixed OnTime and TaskCompleted values and the "00:00:00" CompleteTime fallback.
                var task = new ActiveTaskViewModel
                {
                    Id = fullTask.Id,
                    PlanedTaskId = fullTask.PlannedTaskId,
                    Name = fullTask.Title,
                    Description = fullTask.Description,
                    State = fullTask.Status,
                    CompletionTime = fullTask.CompletionTime,
                    IsAutomated = fullTask.AutoActivate,
                    ActivationTime = fullTask.ActivationDate,
                    StartTime = fullTask.InProgressDate,
                    EndTime = fullTask.CompletionDate,
                    IsOverdue = fullTask.IsOverdue,
                    OnTime = true,
                    TotalUsers = fullTask.UserList.Count,
                    AssignedUserList = fullTask.UserList.Select(u => new UserAssignedBaseViewModel
                    {
                        Id = u.Id,
                        Name = u.Name + " " + u.Surname,
                        Phone = u.Phone,
                        ProfilePhotoUrl = string.IsNullOrEmpty(u.ProfilePhotoUrl)? ApiConstants.NoPic : u.ProfilePhotoUrl,
                        Active = u.Active,
                    }).ToList(),
                    HasLocation = hasLocation,
                    Latitude = fullTask.Latitude != null ? fullTask.Latitude.Value : lat,
                    Longitude = fullTask.Longitude != null ? fullTask.Longitude.Value : lng,
                    Location = fullTask.Location,
                    TaskCompleted = false,
                    DocumentList = docs,
                    TagList = fullTask.TagList,
                    NeedAssistance = fullTask.AssistanceRequired,
                    TotalChatMessages = fullTask.TotalChatMessages,
                    TotalUnreadChatMessages = fullTask.TotalUnreadChatMessages,
                    GroupList = fullTask.GroupList.Select(g => new GroupViewModel
                    {
                        Id = g.Id,
                        GroupName = g.Name,
                    }).ToList(),
                    CompleteTime = string.IsNullOrWhiteSpace(fullTask.CompleteTime) ? "00:00:00" : fullTask.CompleteTime,
                    Repetitive = fullTask.Repetitive,
                    RepeatAt = fullTask.RepeatAt,
                    RepetitiveInstance = fullTask.RepetitiveInstance,
                    Periodicity = fullTask.Periodicity,
                    Schedule = fullTask.Schedule,
                    RepeatEnabled = fullTask.RepeatEnabled
                };
                return task;
            }
            catch (Exception ex)
            {
                // nameof yields just the method name, so both overloads produce the same message
                // format.
                throw new TaskServicesException($"{nameof(GetTaskById)}:{id}", ex);
            }
        }

        /// <summary>
        /// para obtener info de los usuarios de una tarea activa
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        internal async Task<List<UserAssignedBaseViewModel>> GetUsersTaskById(int id)
        {
            // Fetches the whole active task only to return its assigned users, mapped as in
            // AssignedUserList above. Unlike GetTaskById, any failure returns an empty list,
            // including an offline read with nothing saved or a null UserList. An empty result
            // therefore cannot tell a task without users from a failed read.
            try
            {
                var userlist = new List<UserAssignedBaseViewModel>();
                TaskModel fullTask = new TaskModel();
                string jsonTask = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"tasks/{id}/"));
                    ChechSession(response.StatusCode);
                    jsonTask = await response.Content.ReadAsStringAsync();
                    // Refreshes the same (id, 0) cache entry that both GetTaskById overloads read.
                    await App.Database.SaveJsonResponseTaskAsync(jsonTask, 0, id);
                }
                else
                {
                    var resp = await App.Database.GetResponseByIdTaskAsync(id, 0);
                    jsonTask = resp.JsonResponse;
                }
                fullTask = JsonConvert.DeserializeObject<TaskModel>(jsonTask, jsonSerializerSettings);
                // Users keep the order the server sent. A null Surname concatenates as empty,
                // leaving a trailing space after the first name.
                var users = fullTask.UserList.Select(u => new UserAssignedBaseViewModel
                {
                    Id = u.Id,
                    Name = u.Name + " " + u.Surname,
                    Phone = u.Phone,
                    ProfilePhotoUrl = string.IsNullOrEmpty(u.ProfilePhotoUrl) ? ApiConstants.NoPic : u.ProfilePhotoUrl,
                    Active = u.Active,
                }).ToList();
                return users;
            }
            catch (Exception ex)
            {
                return new List<UserAssignedBaseViewModel>();
            }
        }

        /// <summary>
        /// para obtener tareas planeadas -- repetitivas
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        internal async Task<PlannedTaskViewModel> GetPlannedTaskById(int id)
        {
            // Reads a planned task from plannedtasks/{id}/ and maps it into a
            // PlannedTaskViewModel. The result carries elapsed and total time strings, plus groups
            // that hold their own member lists. Errors never escape this method.
            try
            {
                var fullTask = new TaskModel();
                var taskPlanned = new PlannedTaskViewModel();
                string jsonTask = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"plannedtasks/{id}/"));
                    ChechSession(response.StatusCode);
                    jsonTask = await response.Content.ReadAsStringAsync();
                    // Planned data is stored through SaveJsonResponsesTaskByPlanAsync with
                    // TypeResponse.GetPlannedTaskById, not through the call the active-task
                    // readers use.
                    await App.Database.SaveJsonResponsesTaskByPlanAsync(jsonTask, 0, id, TypeResponse.GetPlannedTaskById);
                }
                else
                {
                    // If nothing was ever cached, resp may be null and the outer catch returns an
                    // empty view model.
                    var resp = await App.Database.GetResponseByIdTaskIdPlanAsync(id, 0, TypeResponse.GetPlannedTaskById);
                    jsonTask = resp.JsonResponse;
                }
                // UserList, GroupList and each group's UserList must all be non-null, or the
                // mapping below throws into the catch.
                fullTask = JsonConvert.DeserializeObject<TaskModel>(jsonTask, jsonSerializerSettings);
                // Without an ActivationDate, the elapsed time stays zero and is shown as "0:0".
                var currentTime = new TimeSpan();
                if (fullTask.ActivationDate != null)
                {
                    // This is the time elapsed since activation, measured against the device clock
                    // in DateTime.Now. It is negative if ActivationDate lies in the future.
                    currentTime = DateTime.Now.Subtract(fullTask.ActivationDate.Value);
                }
                var docs = new List<Document>();
                if (fullTask.DocumentList != null)
                {
                    docs = fullTask.DocumentList;
                }

                // CompletionTime is treated as minutes after an int cast, so 90 becomes 1 hour 30
                // minutes.
                TimeSpan startTime = new TimeSpan(0, (int)fullTask.CompletionTime, 0);
                // TotalTime and CurrentTime show only the Hours and Minutes components, unpadded
                // and without days. 90 minutes gives "1:30", 65 minutes gives "1:5", and 1500
                // minutes gives "1:0". TotalUsers comes from the server's own field here, not from
                // counting UserList. HasLocation needs both Latitude and Longitude. Otherwise each
                // missing axis takes its ApiConstants default, and Coordinates is not read.
                taskPlanned = new PlannedTaskViewModel()
                {
                    Id = fullTask.Id,
                    Name = fullTask.Title,
                    TotalTime = $"{startTime.Hours}:{startTime.Minutes}",
                    TotalUsers = fullTask.TotalUsers,
                    CurrentTime = $"{currentTime.Hours}:{currentTime.Minutes}",
                    IsOverdue = fullTask.IsOverdue,
                    OnTime = true,
                    CompletionTime = fullTask.CompletionTime,
                    Description = fullTask.Description,
                    AssignedUserList = fullTask.UserList.Select(u => new UserAssignedBaseViewModel
                    {
                        Id = u.Id,
                        Name = u.Name + " " + u.Surname,
                        Phone = u.Phone,
                        ProfilePhotoUrl = string.IsNullOrEmpty(u.ProfilePhotoUrl) ? ApiConstants.NoPic : u.ProfilePhotoUrl,
                        Active = u.Active,
                    }).ToList(),
                    HasLocation = fullTask.Latitude != null && fullTask.Longitude != null,
                    Latitude = fullTask.Latitude != null ? fullTask.Latitude.Value : ApiConstants.DefaultLatitude,
                    Longitude = fullTask.Longitude != null ? fullTask.Longitude.Value : ApiConstants.DefaultLongitude,
                    Location = fullTask.Location,
                    TaskCompleted = false,
                    DocumentList = docs,
                    TagList = fullTask.TagList,
                    NeedAssistance = fullTask.AssistanceRequired,
                    GroupList = fullTask.GroupList.Select(g => new GroupViewModel
                    {
                        Id = g.Id,
                        GroupName = g.Name,
                        UserList = g.UserList.Select(u => new UserAssignedBaseViewModel
                        {
                            Id = u.Id,
                            Name = u.Name + " " + u.Surname,
                            Phone = u.Phone,
                            ProfilePhotoUrl = string.IsNullOrEmpty(u.ProfilePhotoUrl)?ApiConstants.NoPic : u.ProfilePhotoUrl,
                            Active = u.Active,
                        }).ToList()
                    }).ToList(),
                    Repetitive = fullTask.Repetitive,
                    RepeatAt = fullTask.RepeatAt,
                    RepetitiveInstance = fullTask.RepetitiveInstance,
                    Periodicity = fullTask.Periodicity,
                    RepeatEnabled = fullTask.RepeatEnabled
                };
                return taskPlanned;
            }
            catch (Exception ex)
            {
                // Any failure yields a freshly constructed PlannedTaskViewModel, so callers see
                // that type's default values instead of an exception.
                return new PlannedTaskViewModel();
            }
        }

        /// <summary>
        /// para obtener info de los usuarios de una tarea planeada
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        internal async Task<List<UserAssignedBaseViewModel>> GetUsersPlannedTaskById(int id)
        {
            // This is the planned-task counterpart of GetUsersTaskById. It uses the same user
            // mapping and returns the same empty list on any failure, but reads
            // plannedtasks/{id}/.
            try
            {
                var userlist = new List<UserAssignedBaseViewModel>();
                TaskModel fullTask = new TaskModel();
                string jsonTask = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"plannedtasks/{id}/"));
                    ChechSession(response.StatusCode);
                    jsonTask = await response.Content.ReadAsStringAsync();
                    // This writes the same cache entry as GetPlannedTaskById for the same id.
                    await App.Database.SaveJsonResponsesTaskByPlanAsync(jsonTask, 0, id, TypeResponse.GetPlannedTaskById);
                }
                else
                {
                    // Offline, this reads whatever GetPlannedTaskById or this method last saved
                    // for the id.
                    var resp = await App.Database.GetResponseByIdTaskIdPlanAsync(id, 0, TypeResponse.GetPlannedTaskById);
                    jsonTask = resp.JsonResponse;
                }
                fullTask = JsonConvert.DeserializeObject<TaskModel>(jsonTask, jsonSerializerSettings);
                // Only the task's direct UserList is mapped. Users who belong to the task's groups
                // are not merged in here.
                var users = fullTask.UserList.Select(u => new UserAssignedBaseViewModel
                {
                    Id = u.Id,
                    Name = u.Name + " " + u.Surname,
                    Phone = u.Phone,
                    ProfilePhotoUrl = string.IsNullOrEmpty(u.ProfilePhotoUrl) ? ApiConstants.NoPic : u.ProfilePhotoUrl,
                    Active = u.Active,
                }).ToList();
                return users;
            }
            catch (Exception ex)
            {
                return new List<UserAssignedBaseViewModel>();
            }
        }

        /// <summary>
        /// para obtener docs de una tarea activa - planeada
        /// </summary>
        /// <param name="idTask"></param>
        /// <returns></returns>
        internal async Task<List<DocumentViewModel>> GetDocumentsByIdTask(int idTask, bool isActiveTask)
        {
            // Returns only those files whose Name ends with ApiConstants.PdfExt. GetImagesByIdTask
            // returns the rest, so together the two split DocumentList. isActiveTask picks the
            // tasks or plannedtasks endpoint.
            try
            {
                var docList = new List<DocumentViewModel>();
                var urlApi = GetUrlApi($"tasks/{idTask}/");
                // The active-task URL is built first and replaced when isActiveTask is false.
                if (!isActiveTask)
                {
                    urlApi = GetUrlApi($"plannedtasks/{idTask}/");
                }
                string jsonTasks = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(urlApi);
                    ChechSession(response.StatusCode);
                    jsonTasks = await response.Content.ReadAsStringAsync();
                    // The cache key is idTask plus TypeResponse.GetDocumentsByIdTask and does not
                    // include isActiveTask. An active task and a planned task with the same number
                    // therefore share one stored response.
                    await App.Database.SaveJsonResponsesTaskByPlanAsync(jsonTasks, 0, idTask, TypeResponse.GetDocumentsByIdTask);
                }
                else
                {
                    var resp = await App.Database.GetResponseByIdTaskIdPlanAsync(idTask, 0, TypeResponse.GetDocumentsByIdTask);
                    jsonTasks = resp.JsonResponse;
                }
                var taskModel = JsonConvert.DeserializeObject<TaskModel>(jsonTasks, jsonSerializerSettings);
                // A null DocumentList, or any document with a null Name, throws here, and the
                // catch returns an empty list for the whole task.
                foreach (var doc in taskModel.DocumentList)
                {
                    // EndsWith without a comparison argument is case-sensitive and uses the
                    // current culture. Only names ending in exactly ApiConstants.PdfExt's letter
                    // case count as documents.
                    if (doc.Name.EndsWith(ApiConstants.PdfExt))
                    {
                        var viewModel = new DocumentViewModel
                        {
                            Id = doc.Id,
                            Name = doc.Name,
                            Url = doc.FileUrl,
                        };
                        docList.Add(viewModel);
                    }
                }
                return docList;
            }
            catch
            {
                // Offline with nothing stored, parse errors and network exceptions all produce an
                // empty list.
                return new List<DocumentViewModel>();
            }
        }

        /// <summary>
        /// para obtener imágenes de una tarea activa - planeada
        /// </summary>
        /// <param name="idTask"></param>
        /// <returns></returns>
        internal async Task<List<DocumentViewModel>> GetImagesByIdTask(int idTask, bool isActiveTask)
        {
            // Uses the same request and cache pattern as GetDocumentsByIdTask, under its own
            // TypeResponse key. It keeps every file that is not a PDF by name, and it treats a 500
            // response as a failure.
            try
            {
                var docList = new List<DocumentViewModel>();
                var urlApi = GetUrlApi($"tasks/{idTask}/");
                if (!isActiveTask)
                {
                    urlApi = GetUrlApi($"plannedtasks/{idTask}/");
                }
                string jsonTasks = string.Empty;
                if (RequestCurrentNetworkState()) 
                {
                    SetToken();
                    var response = await Client.GetAsync(urlApi);
                    ChechSession(response.StatusCode);
                    // A 500 stores the server's body in Settings.MessageErrorservice and sets
                    // HasErrorService, then throws only to jump to the catch. Nothing is cached in
                    // that case, so the previously stored images stay available offline.
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        Settings.HasErrorService = true;
                        Settings.MessageErrorservice = response.Content.ReadAsStringAsync().Result;
                        throw new Exception();
                    }
                    jsonTasks = await response.Content.ReadAsStringAsync();
                    // Only bodies from non-500 responses reach the cache.
                    await App.Database.SaveJsonResponsesTaskByPlanAsync(jsonTasks, 0, idTask, TypeResponse.GetImagesByIdTask);
                }
                else
                {
                    var resp = await App.Database.GetResponseByIdTaskIdPlanAsync(idTask, 0, TypeResponse.GetImagesByIdTask);
                    jsonTasks = resp.JsonResponse;
                }
                var taskModel = JsonConvert.DeserializeObject<TaskModel>(jsonTasks, jsonSerializerSettings);
                foreach (var doc in taskModel.DocumentList)
                {
                    // Anything not ending in PdfExt counts as an image, including files with no
                    // extension at all.
                    if (!doc.Name.EndsWith(ApiConstants.PdfExt))
                    {
                        var viewModel = new DocumentViewModel
                        {
                            Id = doc.Id,
                            Name = doc.Name,
                            Url = doc.FileUrl
                        };
                        docList.Add(viewModel);
                    }
                }
                return docList;
            }
            catch
            {
                return new List<DocumentViewModel>();
            }
        }

        /// <summary>
        /// para traer el historial de una tarea activa
        /// </summary>
        /// <param name="id"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        internal async Task<List<LogViewModel>> GetHistoryTaskById(int id, DateTime from, DateTime to, int groupId = 0)
        {
            // Fetches an active task's log between from and to, optionally for one group, and maps
            // each entry to a LogViewModel. Every failure, a 500 response included, returns an
            // empty list.
            try
            {
                // ToUniversalTime treats a DateTime of Kind Unspecified as local time, so from and
                // to are assumed local unless they are marked UTC.
                var dateFrom = from.ToUniversalTime();
                var dateTo = to.ToUniversalTime();
                var historyPath = string.Empty;
                // The "s" format writes the UTC values as yyyy-MM-ddTHH:mm:ss with no offset.
                // GroupId is added only for a positive groupId, so 0 or a negative value requests
                // all groups.
                if (groupId > 0)
                    historyPath = $"tasks/{id}/history?dateFrom={dateFrom:s}&dateTo={dateTo:s}&GroupId={groupId}";
                else
                    historyPath = $"tasks/{id}/history?dateFrom={dateFrom:s}&dateTo={dateTo:s}";
                var logList = new List<LogViewModel>();
                string jsonListLog = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi(historyPath));
                    ChechSession(response.StatusCode);
                    // A 500 records the body in Settings and throws to reach the catch, so nothing
                    // is cached and the caller gets an empty list.
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        Settings.HasErrorService = true;
                        Settings.MessageErrorservice = response.Content.ReadAsStringAsync().Result;
                        throw new Exception();
                    }
                    jsonListLog = await response.Content.ReadAsStringAsync();
                    // Stored under id and TypeResponse.GetHistoryTaskById only; the date range and
                    // groupId are not part of the key. Each online call therefore replaces the
                    // entry, whatever range it asked for.
                    await App.Database.SaveJsonResponsesTaskByPlanAsync(jsonListLog, 0, id, TypeResponse.GetHistoryTaskById);
                }
                else
                {
                    // Offline, this returns the last range fetched for the task, whichever range
                    // that was.
                    var resp = await App.Database.GetResponseByIdTaskIdPlanAsync(id, 0, TypeResponse.GetHistoryTaskById);
                    jsonListLog = resp.JsonResponse;
                }

                var logs = new List<LogModel>();
                // The stored JSON may cover a different range or group than this call asked for,
                // so the range test below is also applied on the device.
                var fullListLogs = JsonConvert.DeserializeObject<List<LogModel>>(jsonListLog, jsonSerializerSettings);
                // Only entries whose UTC time falls between dateFrom and dateTo, both shifted to
                // UTC, are kept.
                logs.AddRange(fullListLogs.FindAll(item => item.Date.ToUniversalTime() >= dateFrom && item.Date.ToUniversalTime() <= dateTo));

                // A log without a User, or whose user has no photo URL, gets ApiConstants.NoPic.
                // Description carries KeyResource exactly as received, and GroupList is passed
                // through.
                return logs.Select(l => new LogViewModel
                {
                    Id = l.Id,
                    ProfilePhotoUrl = l.User != null ? string.IsNullOrEmpty(l.User.ProfilePhotoUrl) ? ApiConstants.NoPic : l.User.ProfilePhotoUrl : ApiConstants.NoPic,
                    Date = l.Date,
                    Description = l.KeyResource,
                    GroupList = l.GroupList
                }).ToList();
            }
            catch (Exception ex)
            {
                return new List<LogViewModel>();
            }
        }

        /// <summary>
        ///  para traer el historial de una tarea planeada
        /// </summary>
        /// <param name="id"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        internal async Task<List<LogViewModel>> GetHistoryPlannedTaskById(int id, DateTime from, DateTime to, int groupId = 0)
        {
            // Reads planned-task history with the same request, 500 handling and caching pattern
            // as GetHistoryTaskById. The differences are that dates are formatted with
            // ApiConstants.ShortDateString, every returned entry is kept without an on-device
            // range test, and GroupList is not copied into the view models.
            try
            {
                var dateFrom = from.ToUniversalTime();
                var dateTo = to.ToUniversalTime();
                var filterRequest = new LogsFilterRequest()
                {
                    DateFrom = from,
                    DateTo = dateTo,
                    GroupId = null,
                };
                if (groupId > 0)
                {
                    filterRequest.GroupId = groupId;
                }
                var logList = new List<LogViewModel>();
                string jsonListLog = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    // The query uses dateFrom and dateTo from above with
                    // ApiConstants.ShortDateString. The filterRequest built above is never sent;
                    // a positive groupId is added to the query as GroupId.
                    var groupQuery = groupId > 0 ? $"&GroupId={groupId}" : string.Empty;
                    var response = await Client.GetAsync(GetUrlApi($"plannedTasks/{id}/history?dateFrom={dateFrom.ToString(ApiConstants.ShortDateString)}&dateTo={dateTo.ToString(ApiConstants.ShortDateString)}{groupQuery}"));
                    ChechSession(response.StatusCode);
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        Settings.HasErrorService = true;
                        Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new Exception();
                    }
                    jsonListLog = await response.Content.ReadAsStringAsync();
                    // Keyed by id and TypeResponse.GetHistoryPlannedTaskById, again without the
                    // dates or group. Offline calls therefore return the last fetched history
                    // unchanged.
                    await App.Database.SaveJsonResponsesTaskByPlanAsync(jsonListLog, 0, id, TypeResponse.GetHistoryPlannedTaskById);
                }
                else
                {
                    var resp = await App.Database.GetResponseByIdTaskIdPlanAsync(id, 0, TypeResponse.GetHistoryPlannedTaskById);
                    jsonListLog = resp.JsonResponse;
                }

                List<LogModel> fullListLogs = JsonConvert.DeserializeObject<List<LogModel>>(jsonListLog, jsonSerializerSettings);

                // A null deserialization result, as from a JSON null body, throws at Select and
                // falls through to the empty list.
                return fullListLogs.Select(l => new LogViewModel
                {
                    Id = l.Id,
                    ProfilePhotoUrl = l.User != null ? string.IsNullOrEmpty(l.User.ProfilePhotoUrl) ? ApiConstants.NoPic : l.User.ProfilePhotoUrl : ApiConstants.NoPic,
                    Date = l.Date,
                    Description = l.KeyResource
                }).ToList();
            }
            catch (Exception ex)
            {
                return new List<LogViewModel>();
            }
        }

        #region STATE ACTIVE TASK

        /// <summary>
        /// POSTs with no body to tasks/{id}/activate and returns true only for 200 OK. A 500 leaves
        /// the raw body in Settings.MessageErrorservice. Any other code returns false without
        /// touching Settings. Offline, nothing is sent and the offline text from AppResources is
        /// set instead.
        /// </summary>
        internal async Task<bool> ActivateTaskAsync(int idTask)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var url = GetUrlApi($"tasks/{idTask}/activate");
                    var response = await Client.PostAsync(url, null).ConfigureAwait(false);
                    // Only 200 counts as success; a 201 or 204 still returns false. A 403 lands in
                    // the default branch and sets no message.
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            // HasErrorService is only ever set to true in this class. Callers see
                            // a flag that may remain from an earlier failed call unless they clear
                            // it.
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
                // Exceptions such as a failed connection return false without setting any error
                // message.
                return false;
            }
        }

        /// <summary>
        /// Starts the task through tasks/{id}/start. Besides 500, a 403 also sets
        /// Settings.NotAuthorized. Both error bodies have every double quote replaced by a space,
        /// so a JSON string body "Busy" becomes " Busy ".
        /// </summary>
        internal async Task<bool> StartTaskAsync(int idTask)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var url = GetUrlApi($"tasks/{idTask}/start");
                    var response = await Client.PostAsync(url, null).ConfigureAwait(false);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = (await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Replace('"', ' ');
                            return false;
                        case HttpStatusCode.Forbidden:
                            Settings.HasErrorService = true;
                            Settings.NotAuthorized = true;
                            Settings.MessageErrorservice = (await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Replace('"', ' ');
                            return false;
                        default:
                            // Any other status returns false with Settings unchanged.
                            return false;
                    }
                }
                else
                {
                    // Offline, the request is never attempted. The flag and offlineMode text tell
                    // the caller why false came back.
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
        /// Completes the task through tasks/{idTask}/complete, with the same 200, 500 and 403
        /// handling as StartTaskAsync, quote replacement included.
        /// </summary>
        internal async Task<bool> CompleteTaskAsync(int idTask, int idPlan)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var url = GetUrlApi($"tasks/{idTask}/complete");
                    var response = await Client.PostAsync(url, null).ConfigureAwait(false);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = (await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Replace('"', ' ');
                            return false;
                        case HttpStatusCode.Forbidden:
                            Settings.HasErrorService = true;
                            Settings.NotAuthorized = true;
                            Settings.MessageErrorservice = (await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Replace('"', ' ');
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
        /// Marks the task as needing help through tasks/{id}/requireAssistance.
        /// NotNeedAssitenceTaskAsync below clears it through notrequireAssistance. Both handle 200,
        /// 500 and 403 like StartTaskAsync.
        /// </summary>
        internal async Task<bool> NeedAssitenceTaskAsync(int idTask)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var url = GetUrlApi($"tasks/{idTask}/requireAssistance");
                    var response = await Client.PostAsync(url, null).ConfigureAwait(false);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = (await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Replace('"', ' ');
                            return false;
                        case HttpStatusCode.Forbidden:
                            Settings.HasErrorService = true;
                            Settings.NotAuthorized = true;
                            Settings.MessageErrorservice = (await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Replace('"', ' ');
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
        /// Status handling matches StartTaskAsync. Here, though, the post is awaited on the
        /// captured context, and error bodies are read through Result instead of being awaited.
        /// </summary>
        internal async Task<bool> NotNeedAssitenceTaskAsync(int idTask)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var url = GetUrlApi($"tasks/{idTask}/notrequireAssistance");
                    var response = await Client.PostAsync(url, null);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = response.Content.ReadAsStringAsync().Result.Replace('"', ' ');
                            return false;
                        case HttpStatusCode.Forbidden:
                            Settings.HasErrorService = true;
                            Settings.NotAuthorized = true;
                            Settings.MessageErrorservice = response.Content.ReadAsStringAsync().Result.Replace('"', ' ');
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
        /// Asks the server to activate the task later. date is converted to UTC and written in the
        /// "s" format as startDate in the query. A 400 and a 500 both leave the server's body in
        /// Settings.MessageErrorservice. A 403 is not singled out and simply returns false.
        /// </summary>
        internal async Task<bool> ScheduleActivationTaskAsync(int idTask, DateTime date)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    // A date of Kind Unspecified is taken as local time before conversion, as with
                    // the history queries.
                    var url = GetUrlApi($"tasks/{idTask}/schedule/activate?startDate={date.ToUniversalTime():s}");
                    var response = await Client.PostAsync(url, null).ConfigureAwait(false);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.BadRequest:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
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

        #endregion STATE ACTIVE TASK

        #region Notification

        /// <summary>
        /// Marks the task's notification as read. It skips the RequestCurrentNetworkState check,
        /// and the result is true for any response PostAsync returns, whatever its status code.
        /// Only an exception makes it false, and no Settings message is written either way.
        /// </summary>
        internal async Task<bool> MarkAsReadAsync(int id)
        {
            var result = false;
            try
            {
                SetToken();
                // Unlike the state calls, which post a null content, this one posts whatever
                // GetContent builds from a null model.
                var content = GetContent(null);
                var requestResult = await Client.PostAsync(GetUrlApi($"tasks/{id}/notification/read"), content);
                result = requestResult != null;
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }

        #endregion Notification

        #region UPDATE INFO

        /// <summary>
        /// PUTs the given TaskUpdateLocationModel to /tasks/{id}/location, with 200 as the only
        /// success. A 500 or 403 stores the body in Settings.MessageErrorservice. Unlike the state
        /// calls, a 403 does not set NotAuthorized, and quotes in the body are kept.
        /// </summary>
        internal async Task<bool> UpdateActiveTaskLocationAsync(int id, TaskUpdateLocationModel task, DateTime date)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    // Unlike the state and read calls, this path begins with a slash. How it joins
                    // the base address is decided by GetUrlApi.
                    var url = GetUrlApi($"/tasks/{id}/location");
                    var response = await Client.PutAsync(url, GetContent(task));
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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
        /// Same request and status handling as UpdateActiveTaskLocationAsync, against
        /// /plannedTasks/{id}/location.
        /// </summary>
        internal async Task<bool> UpdatePlanedTaskLocationAsync(int id, TaskUpdateLocationModel task)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var url = GetUrlApi($"/plannedTasks/{id}/location");
                    var response = await Client.PutAsync(url, GetContent(task));
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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
        /// Wraps description in a TaskUpdateDescriptionModel and PUTs it to
        /// /tasks/{id}/description. The text is sent exactly as given, with no null or empty check
        /// here.
        /// </summary>
        internal async Task<bool> UpdateActiveTaskDescriptionAsync(int id, string description)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    // The model is built only in the online branch; offline, the method returns
                    // false before creating anything.
                    var task = new TaskUpdateDescriptionModel { Description = description };
                    SetToken();
                    var url = GetUrlApi($"/tasks/{id}/description");
                    var response = await Client.PutAsync(url, GetContent(task));
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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
        /// Planned-task counterpart of UpdateActiveTaskDescriptionAsync that targets
        /// /plannedTasks/{id}/description, with the same 200, 500 and 403 handling.
        /// </summary>
        internal async Task<bool> UpdatePlanedTaskDescriptionAsync(int id, string description, DateTime date)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    var task = new TaskUpdateDescriptionModel { Description = description };
                    SetToken();
                    var url = GetUrlApi($"/plannedTasks/{id}/description");
                    var response = await Client.PutAsync(url, GetContent(task)).ConfigureAwait(false);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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

        #endregion UPDATE INFO

        #region USER ASSIGNMENTS ACTIVE
        /// <summary>
        /// Assigns users to an active task by PUTting a list of ClientUser objects to
        /// tasks/{idTask}/users, one per id in idUsers order. Duplicate ids are sent as duplicates,
        /// and an empty idUsers sends an empty list.
        /// </summary>
        internal async Task<bool> AddUsersTaskAsync(int idTask, List<int> idUsers)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var users = new List<ClientUser>();
                    // One Client instance carrying Settings.IdClient is shared by every ClientUser
                    // in the list, so every entry names the same client.
                    var client = new Client { Id = Settings.IdClient };
                    foreach (int id in idUsers)
                    {
                        users.Add(new ClientUser { Id = id, Client = client });
                    }
                    var url = GetUrlApi($"tasks/{idTask}/users");
                    var response = await Client.PutAsync(url, GetContent(users)).ConfigureAwait(false);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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
        /// Removal POSTs the same ClientUser list shape to tasks/{idTask}/users/remove rather than
        /// using an HTTP DELETE. Results are reported as in AddUsersTaskAsync.
        /// </summary>
        internal async Task<bool> RemoveUsersTaskAsync(int idTask, List<int> idUsers)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var users = new List<ClientUser>();
                    var client = new Client { Id = Settings.IdClient };
                    foreach (int id in idUsers)
                    {
                        users.Add(new ClientUser { Id = id, Client = client });
                    }
                    var url = GetUrlApi($"tasks/{idTask}/users/remove");
                    var response = await Client.PostAsync(url, GetContent(users)).ConfigureAwait(false);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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
        /// Adds groups with a POST to tasks/{idTask}/groups, whereas users are added with a PUT.
        /// Each Group carries only its id and the shared Client.
        /// </summary>
        internal async Task<bool> AddGroupsTaskAsync(int idTask, List<int> idGroups)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var groups = new List<Group>();
                    var client = new Client { Id = Settings.IdClient };
                    foreach (int id in idGroups)
                    {
                        groups.Add(new Group { Id = id, Client = client });
                    }
                    var url = GetUrlApi($"tasks/{idTask}/groups");
                    var response = await Client.PostAsync(url, GetContent(groups));
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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
        /// Removes groups by POSTing the same Group list shape to tasks/{idTask}/groups/remove,
        /// with the usual 200, 500 and 403 handling.
        /// </summary>
        internal async Task<bool> RemoveGroupsTaskAsync(int idTask, List<int> idGroups)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var groups = new List<Group>();
                    var client = new Client { Id = Settings.IdClient };
                    foreach (int id in idGroups)
                    {
                        groups.Add(new Group { Id = id, Client = client });
                    }
                    var url = GetUrlApi($"tasks/{idTask}/groups/remove");
                    var response = await Client.PostAsync(url, GetContent(groups)).ConfigureAwait(false);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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
        /////////////////////
        ////PLANNED TASKS////
        /////////////////////
        internal async Task<bool> AddUsersPlannedTaskAsync(int idPlannedTask, List<int> idUsers)
        {
            // Planned-task version of AddUsersTaskAsync: the same ClientUser list and PUT, sent to
            // plannedTasks/{idPlannedTask}/users.
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var users = new List<ClientUser>();
                    var client = new Client { Id = Settings.IdClient };
                    foreach (int id in idUsers)
                    {
                        users.Add(new ClientUser { Id = id, Client = client });
                    }
                    var url = GetUrlApi($"plannedTasks/{idPlannedTask}/users");
                    var response = await Client.PutAsync(url, GetContent(users)).ConfigureAwait(false);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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
        /// Planned-task version of RemoveUsersTaskAsync, POSTing the ClientUser list to
        /// plannedTasks/{idPlannedTask}/users/remove.
        /// </summary>
        internal async Task<bool> RemoveUsersPlannedTaskAsync(int idPlannedTask, List<int> idUsers)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var users = new List<ClientUser>();
                    var client = new Client { Id = Settings.IdClient };
                    foreach (int id in idUsers)
                    {
                        users.Add(new ClientUser { Id = id, Client = client });
                    }
                    var url = GetUrlApi($"plannedTasks/{idPlannedTask}/users/remove");
                    var response = await Client.PostAsync(url, GetContent(users)).ConfigureAwait(false);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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
        /// Takes a single groupId, unlike the active-task group calls. It sends the id as a
        /// one-element list through a PUT to plannedTasks/{idPlannedTask}/groups.
        /// </summary>
        internal async Task<bool> AddGroupPlannedTaskAsync(int idPlannedTask, int groupId)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var url = GetUrlApi($"plannedTasks/{idPlannedTask}/groups");
                    // The entry is an anonymous object whose only property is ItemId, so groupId 7
                    // becomes one item with ItemId 7. No Client is attached, unlike the
                    // active-task Group entries.
                    var groups = new List<object> { new { ItemId = groupId } };
                    var response = await Client.PutAsync(url, GetContent(groups)).ConfigureAwait(false);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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
        /// Removes one group by POSTing the same one-element ItemId list to
        /// plannedTasks/{idPlannedTask}/groups/remove.
        /// </summary>
        internal async Task<bool> RemoveGroupPlannedTaskAsync(int idPlannedTask, int groupId)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var url = GetUrlApi($"plannedTasks/{idPlannedTask}/groups/remove");
                    var groups = new List<object> { new { ItemId = groupId } };
                    var response = await Client.PostAsync(url, GetContent(groups)).ConfigureAwait(false);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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

        #endregion

        #region REPEAT TASK
        /// <summary>
        /// Turns on repetition for a task through tasks/{idTask}/repeat. Before its switch it
        /// passes the status to ChechSession, which the earlier state calls do not do.
        /// </summary>
        public async Task<bool> StartRepetitiveTaskAsync(int idTask)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var url = GetUrlApi($"tasks/{idTask}/repeat");
                    HttpResponseMessage response = await Client.PostAsync(url, null).ConfigureAwait(false);
                    ChechSession(response.StatusCode);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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
                // Any exception is reported as AppResources.timeOut with HasErrorService set,
                // whatever its actual cause. The earlier state calls return false silently
                // instead.
                Settings.HasErrorService = true;
                Settings.MessageErrorservice = AppResources.timeOut;
                return false;
            }
        }
        /// <summary>
        /// Counterpart of StartRepetitiveTaskAsync: it posts to tasks/{idTask}/notRepeat with
        /// identical status and exception handling.
        /// </summary>
        public async Task<bool> StopRepetitiveTaskAsync(int idTask)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {                    
                    SetToken();
                    var url = GetUrlApi($"tasks/{idTask}/notRepeat");
                    HttpResponseMessage response = await Client.PostAsync(url, null).ConfigureAwait(false);
                    ChechSession(response.StatusCode);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return false;
                        case HttpStatusCode.Forbidden:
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
                Settings.HasErrorService = true;
                Settings.MessageErrorservice = AppResources.timeOut;
                return false;
            }
        }
        #endregion
    }
}
