/*
 * Reads and changes plans through a REST API and turns the JSON it returns into view models for
 * screens. Each read method checks connectivity first. When online it calls SetToken, sends the
 * GET, stores the raw response body in App.Database under a TypeResponse key (and often a plan
 * id), then deserializes it. When offline it reads the last stored body for that same key instead.
 * Read failures are swallowed, giving an empty result, except in the two detail methods that wrap
 * them in PlanServicesException. The four write methods post only when online, return a bool, and
 * report problems through Settings.HasErrorService and Settings.MessageErrorservice. The shared
 * mappers turn ActivatedPlan and TaskModel records into PlanViewModel and TaskViewModel.
 */
using Newtonsoft.Json;
using zenvevan.Core.ApiServices.Base;
using zenvevan.Core.Helpers;
using zenvevan.Data;
using zenvevan.Models;
using zenvevan.Models.Business;
using zenvevan.Models.Constants;
using zenvevan.Models.Users;
using zenvevan.Resources;
using zenvevan.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace zenvevan.Core
{
    /// <summary>
    /// The base is built with ApiConstants.urlBase. Every request path below is relative and goes
    /// through GetUrlApi, with Client doing the HTTP work and jsonSerializerSettings used for all
    /// deserialization.
    /// </summary>
    public class PlanServices : ApiBase
    {
        /// <summary>
        /// GetActivePlansAsync, GetCompletedPlansAsync and GetCancelledPlansAsync each replace this
        /// with a fresh list before filling it, so after a call it holds the list built by the most
        /// recent of them.
        /// </summary>
        private List<PlanViewModel> planModels;
        public int PlanModel { get; private set; }

        /// <summary>
        /// Only the base address is set here; no other state is prepared, and planModels stays null
        /// until one of the three list methods runs.
        /// </summary>
        public PlanServices()
           : base(ApiConstants.urlBase)
        {
        }

        #region GET METHODS

        /// <summary>
        /// Builds the dashboard list of plans activated for one user, each with its pending tasks
        /// attached. A 500 response is turned into an exception on purpose, so the catch returns an
        /// empty list while the server's message stays in Settings for the UI to show.
        /// </summary>
        public async Task<List<UserPlanViewModel>> GetActivePlansByUserIdAsync(int userId)
        {
            try
            {
                List<UserPlanViewModel> userPlans = new List<UserPlanViewModel>();
                string jsonListPlans = string.Empty;
                // Only this check decides between the live API and the cached body stored under
                // ActivatedPlanByUser; there is no fallback to the cache if the live call fails.
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"plans/activated/GetByUser/{userId}/"));
                    // The session check sees the status code before anything else, so it runs even
                    // on error responses.
                    ChechSession(response.StatusCode);
                    // Only a 500 is handled here. Any other status still has its body cached and
                    // parsed below, and a body that is not a plan list fails deserialization and
                    // ends in the empty-list catch.
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        Settings.HasErrorService = true;
                        // The error text is read synchronously with .Result before throwing, so
                        // the message is in Settings by the time the catch runs.
                        Settings.MessageErrorservice = response.Content.ReadAsStringAsync().Result;
                        throw new Exception();
                    }

                    jsonListPlans = await response.Content.ReadAsStringAsync();
                    // The body is saved before it is parsed, so the cache holds whatever the
                    // server last sent under this key, parseable or not.
                    await App.Database.SaveJsonResponseAsync(jsonListPlans, TypeResponse.ActivatedPlanByUser);
                }
                else
                {
                    // The offline path reads the snapshot saved by the online branch above. Any
                    // failure reading or parsing it ends in the catch and an empty list.
                    jsonListPlans = (await App.Database.GetResponseAsync(TypeResponse.ActivatedPlanByUser)).JsonResponse;
                }
                var result = JsonConvert.DeserializeObject<List<ActivatedPlan>>(jsonListPlans, jsonSerializerSettings);
                // Calling GetUserPlanViewModel for every plan before awaiting anything lets their
                // task requests run at the same time instead of one after another.
                List<Task<UserPlanViewModel>> taskList = new List<Task<UserPlanViewModel>>();
                foreach (var item in result)
                {
                    taskList.Add(GetUserPlanViewModel(item));
                }
                // If any of these tasks throws, WhenAll rethrows and the whole method returns an
                // empty list rather than a partial one.
                await Task.WhenAll(taskList);
                // Every task has completed at this point, so reading Result does not block. The
                // tasks are read in the same order as the server list.
                foreach (var task in taskList)
                {
                    userPlans.Add(task.Result);
                }

                // OrderBy is stable, so plans with equal Order keep the order the server sent them
                // in.
                return userPlans.OrderBy(p => p.Order).ToList();

            }
            catch (Exception)
            {
                return new List<UserPlanViewModel>();
            }
        }

        /// <summary>
        /// Maps one activated plan to a card view model and loads its active tasks through
        /// GetTaskActivePlan. That call catches its own failures and yields an empty list, so a
        /// task error only leaves this plan without tasks.
        /// </summary>
        private async Task<UserPlanViewModel> GetUserPlanViewModel(ActivatedPlan activatedPlan)
        {
            var newPlan = new UserPlanViewModel()
            {
                Id = activatedPlan.Id,
                Order = activatedPlan.Plan.Order,
                Name = activatedPlan.Name,
                Description = activatedPlan.Description,
                Icon = activatedPlan.Type != null ? $"t{(int)activatedPlan.Type.Value}.png" : ApiConstants.NoIcon,
                StartTime = activatedPlan.ActivationDate
            };

            // activeTask is true and no reference time is passed, so for completed or cancelled
            // plans an unfinished task gets a null EndTime rather than the plan's closing time.
            List<TaskViewModel> pendingTasks = await GetTaskActivePlan(activatedPlan.Id, true, activatedPlan.Status);
            // TotalTasks here counts only the active tasks returned, not every task in the plan.
            newPlan.TotalTasks = pendingTasks.Count;
            newPlan.Tasks = pendingTasks;
            // Tasks and TasksToShow point at the same list instance, so changing the contents of
            // one changes the other until one is reassigned.
            newPlan.TasksToShow = pendingTasks;
            return newPlan;
        }

        /// <summary>
        /// Lists the plans of client Settings.IdClient that are not activated, sorted by Order.
        /// Unlike GetActivePlansByUserIdAsync there is no special 500 handling: any body is cached
        /// and parsed, and a parse or network failure gives an empty list.
        /// </summary>
        public async Task<List<Plans>> GetInactivePlans()
        {
            var inactivePlans = new List<Plans>();
            try
            {
                var jsonListPlans = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    // The client id is taken from Settings at call time, so Settings.IdClient must
                    // be set before this runs.
                    var response = await Client.GetAsync(GetUrlApi($"clients/{Settings.IdClient}/plans/inactive"));
                    ChechSession(response.StatusCode);
                    jsonListPlans = await response.Content.ReadAsStringAsync();
                    await App.Database.SaveJsonResponseAsync(jsonListPlans, TypeResponse.InactivePlans);
                }
                else
                {
                    jsonListPlans = (await App.Database.GetResponseAsync(TypeResponse.InactivePlans)).JsonResponse;
                }
                var result = JsonConvert.DeserializeObject<List<Models.Business.Plan>>(jsonListPlans, jsonSerializerSettings);

                foreach (var item in result)
                {

                    // Every inactive plan gets State 0 regardless of what the server sent; the
                    // icon rule matches the other mappers ("t" plus the Type number plus ".png").
                    inactivePlans.Add(new Plans
                    {
                        Id = item.Id,
                        Order = item.Order,
                        Name = item.Name,
                        Description = item.Description,
                        Icon = item.Type != null ? $"t{(int)item.Type.Value}.png" : ApiConstants.NoIcon,
                        State = 0,
                    });
                }
            }

            catch (Exception)
            {
                inactivePlans = new List<Plans>();
            }

            // Sorting happens after the try/catch, so both a normal result and the empty fallback
            // pass through it.
            return inactivePlans.OrderBy(p => p.Order).ToList();
        }
        /// <summary>
        /// Builds the detail page of a not-yet-activated plan in three stages: plan data, automated
        /// tasks, non-automated tasks. Only a failure in the first stage escapes, wrapped in
        /// PlanServicesException with "InactivePlanDetail:" and the id. Each task stage has its own
        /// catch, so a failure there just leaves that list empty. Connectivity is checked again in
        /// every stage, so a change in network state mid-call can mix live and cached data.
        /// </summary>
        internal async Task<InactivePlanViewModel> InactivePlanDetail(int idPlan)
        {
            try
            {
                var jsonUserToken = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"plans/{idPlan}/"));
                    ChechSession(response.StatusCode);
                    jsonUserToken = await response.Content.ReadAsStringAsync();
                    // Cached per plan under InactivePlanDetail. GetDocumentsByIdPlan and
                    // GetImagesByIdPlan call the same endpoint but store under their own keys, so
                    // each offline read sees only its own snapshot.
                    await App.Database.SaveJsonResponseHistoryByPlanAsync(jsonUserToken, idPlan, TypeResponse.InactivePlanDetail);

                }
                else
                {
                    jsonUserToken = (await App.Database.GetResponseHistoryByPlanAsync(idPlan, TypeResponse.InactivePlanDetail)).JsonResponse;
                }
                var result = JsonConvert.DeserializeObject<Models.Business.Plan>(jsonUserToken, jsonSerializerSettings);

                var planViewModel = new InactivePlanViewModel
                {
                    Id = result.Id,
                    Name = result.Name,
                    Description = result.Description,
                    Icon = result.Type != null ? $"t{(int)result.Type.Value}.png" : ApiConstants.NoIcon,
                    Tags = new List<Tag>(),
                    State = false,
                    DocumentList = result.DocumentList,
                    CreationDate = result.CreationDate,
                    HasDocuments = result.DocumentList?.Count() > 0 ? true : false
                };
                // This inner try keeps a failure in the automated-task request or mapping from
                // discarding the plan data built above.
                try
                {
                    var tagsAutomatedTasks = new List<string>();
                    var jsonAuthomatedTasks = string.Empty;
                    if (RequestCurrentNetworkState())
                    {
                        SetToken();
                        var response = await Client.GetAsync(GetUrlApi($"plans/{idPlan}/tasks/automated/"));
                        ChechSession(response.StatusCode);
                        jsonAuthomatedTasks = await response.Content.ReadAsStringAsync();
                        // Automated tasks are cached per plan under Authomated, separately from
                        // the non-automated list below.
                        await App.Database.SaveJsonResponseTaskByPlanAsync(jsonAuthomatedTasks, idPlan, TypeResponse.Authomated);
                    }
                    else
                    {
                        jsonAuthomatedTasks = (await App.Database.GetResponseTasksByPlanAsync(idPlan, TypeResponse.Authomated)).JsonResponse;
                    }
                    // Each automated task becomes a TaskBaseViewModel with State fixed at 1 and
                    // IsSelected false.
                    var automatedTask = JsonConvert.DeserializeObject<List<TaskBaseModel>>(jsonAuthomatedTasks, jsonSerializerSettings);

                    planViewModel.AutomatedTasks = new List<TaskBaseViewModel>();
                    foreach (var item in automatedTask)
                    {
                        var vm = new TaskBaseViewModel
                        {
                            Id = item.id,
                            Name = item.title,
                            Description = item.description,
                            Location = item.location,
                            Latitude = item.latitude != null ? item.latitude : ApiConstants.DefaultLatitude,
                            Longitude = item.longitude != null ? item.longitude : ApiConstants.DefaultLongitude,
                            State = 1,
                            CompletionTime = item.completionTime != null ? item.completionTime.Value : 0,
                            IsAutomated = item.autoActivate,
                            IsSelected = false,
                            ShowToComplete = item.completionTime == 0 ? false : true,
                            TagList = item.tagList,
                            Repetitive = item.Repetitive,
                            RepetitiveInstance = item.RepetitiveInstance,
                            RepeatEnabled = item.RepeatEnabled,
                            RepeatAt = item.RepeatAt,
                            Schedule = item.Schedule,
                            Periodicity = item.Periodicity,
                            TotalUsers = item.TotalUsers,
                            AssignedUserList = item.userList.Select(u => new UserAssignedBaseViewModel
                            {
                                Id = u.Id,
                                Name = u.Name + " " + u.Surname,
                                Phone = u.Phone,
                                ProfilePhotoUrl = string.IsNullOrEmpty(u.ProfilePhotoUrl) ? ApiConstants.NoPic : u.ProfilePhotoUrl,
                                Active = u.Active,
                            }).ToList()
                        };
                        tagsAutomatedTasks.AddRange(item.tagList);
                        planViewModel.AutomatedTasks.Add(vm);

                    }
                }
                catch (Exception)
                {
                    // The catch assigns a new list, so tasks already added before the failure are
                    // dropped rather than shown as a partial list.
                    planViewModel.AutomatedTasks = new List<TaskBaseViewModel>();
                }


                // The non-automated stage mirrors the automated one but uses its own endpoint and
                // cache key NonAuthomated; its failures are also contained locally.
                try
                {
                    var jsonAuthomatedTasks = string.Empty;
                    if (RequestCurrentNetworkState())
                    {
                        SetToken();
                        var response = await Client.GetAsync(GetUrlApi($"plans/{idPlan}/tasks/nonAutomated/"));
                        ChechSession(response.StatusCode);
                        jsonAuthomatedTasks = await response.Content.ReadAsStringAsync();
                        await App.Database.SaveJsonResponseTaskByPlanAsync(jsonAuthomatedTasks, idPlan, TypeResponse.NonAuthomated);
                    }
                    else
                    {
                        var res = await App.Database.GetResponseTasksByPlanAsync(idPlan, TypeResponse.NonAuthomated);
                        jsonAuthomatedTasks = res.JsonResponse;
                    }
                    var nonAutomatedTask = JsonConvert.DeserializeObject<List<TaskBaseModel>>(jsonAuthomatedTasks, jsonSerializerSettings);
                    planViewModel.NonAutomatedTasks = new List<TaskBaseViewModel>();
                    foreach (var item in nonAutomatedTask)
                    {
                        // Same mapping as the automated tasks, including the completionTime rules.
                        // The assigned-user projection here does not set Active, so that property
                        // keeps its default.
                        var vm = new TaskBaseViewModel
                        {
                            Id = item.id,
                            Name = item.title,
                            Description = item.description,
                            Location = item.location,
                            Latitude = item.latitude != null ? item.latitude : ApiConstants.DefaultLatitude,
                            Longitude = item.longitude != null ? item.longitude : ApiConstants.DefaultLongitude,
                            State = 1,
                            CompletionTime = item.completionTime != null ? item.completionTime.Value : 0,
                            IsAutomated = item.autoActivate,
                            IsSelected = false,
                            ShowToComplete = item.completionTime == 0 ? false : true,
                            TagList = item.tagList,
                            Schedule = item.Schedule,
                            RepetitiveInstance = item.RepetitiveInstance,
                            Repetitive = item.Repetitive,
                            Periodicity = item.Periodicity,
                            RepeatAt = item.RepeatAt,
                            RepeatEnabled = item.RepeatEnabled,
                            TotalUsers = item.TotalUsers,
                            AssignedUserList = item.userList.Select(u => new UserAssignedBaseViewModel
                            {
                                Id = u.Id,
                                Name = u.Name + " " + u.Surname,
                                Phone = u.Phone,
                                ProfilePhotoUrl = string.IsNullOrEmpty(u.ProfilePhotoUrl) ? ApiConstants.NoPic : u.ProfilePhotoUrl
                            }).ToList()
                        };
                        planViewModel.NonAutomatedTasks.Add(vm);
                    }
                }
                catch (Exception)
                {
                    // As above, a failure part way through replaces the partly filled list with an
                    // empty one.
                    planViewModel.NonAutomatedTasks = new List<TaskBaseViewModel>();
                }

                return planViewModel;
            }
            catch (Exception ex)
            {
                // The failure keeps the original exception as inner exception and tags it with the
                // method name and plan id.
                throw new PlanServicesException($"InactivePlanDetail:{idPlan}", ex);
            }

        }
        /// <summary>
        /// Returns only the plan documents whose Name ends with ".pdf"; GetImagesByIdPlan returns
        /// the rest. Any failure, including a plan with a null DocumentList or a document with a
        /// null Name, gives an empty list.
        /// </summary>
        internal async Task<List<DocumentViewModel>> GetDocumentsByIdPlan(int idPlan)
        {
            try
            {
                List<DocumentViewModel> docList = new List<DocumentViewModel>();
                var jsonUserToken = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"plans/{idPlan}/"));
                    ChechSession(response.StatusCode);
                    jsonUserToken = await response.Content.ReadAsStringAsync();
                    // Although the endpoint is the plan detail, the body is cached under
                    // GetDocumentsByIdPlan, so the offline read below only finds data this method
                    // saved itself.
                    await App.Database.SaveJsonResponseHistoryByPlanAsync(jsonUserToken, idPlan, TypeResponse.GetDocumentsByIdPlan);
                }
                else
                {
                    jsonUserToken = (await App.Database.GetResponseHistoryByPlanAsync(idPlan, TypeResponse.GetDocumentsByIdPlan)).JsonResponse;
                }
                var result = JsonConvert.DeserializeObject<Models.Business.Plan>(jsonUserToken, jsonSerializerSettings);
                foreach (var item in result.DocumentList)
                {
                    // EndsWith(string) is case-sensitive, so "report.pdf" lands here but
                    // "REPORT.PDF" is treated as an image by GetImagesByIdPlan.
                    if (item.Name.EndsWith(".pdf"))
                    {
                        docList.Add(new DocumentViewModel
                        {
                            Id = item.Id,
                            Name = item.Name,
                            Url = item.FileUrl
                        });
                    }
                }

                return docList;
            }
            catch (Exception)
            {
                return new List<DocumentViewModel>();
            }
        }
        /// <summary>
        /// Returns every plan document whose Name does not end with ".pdf", the complement of
        /// GetDocumentsByIdPlan over the same DocumentList. It has its own cache key
        /// GetImagesByIdPlan.
        /// </summary>
        internal async Task<List<DocumentViewModel>> GetImagesByIdPlan(int idPlan)
        {
            try
            {
                List<DocumentViewModel> docList = new List<DocumentViewModel>();
                var jsonUserToken = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"plans/{idPlan}/"));
                    ChechSession(response.StatusCode);
                    jsonUserToken = await response.Content.ReadAsStringAsync();
                    await App.Database.SaveJsonResponseHistoryByPlanAsync(jsonUserToken, idPlan, TypeResponse.GetImagesByIdPlan);
                }
                else
                {
                    jsonUserToken = (await App.Database.GetResponseHistoryByPlanAsync(idPlan, TypeResponse.GetImagesByIdPlan)).JsonResponse;
                }
                var result = JsonConvert.DeserializeObject<Models.Business.Plan>(jsonUserToken, jsonSerializerSettings);
                foreach (var item in result.DocumentList)
                {
                    // Anything not ending in lowercase ".pdf" counts as an image, including files
                    // with no extension or upper-case ".PDF".
                    if (!item.Name.EndsWith(".pdf"))
                    {
                        docList.Add(new DocumentViewModel
                        {
                            Id = item.Id,
                            Name = item.Name,
                            Url = item.FileUrl
                        });
                    }
                }

                return docList;
            }
            catch (Exception)
            {
                return new List<DocumentViewModel>();
            }
        }
        /// <summary>
        /// Asks the server to activate plan idPlan with an empty POST body, returning true only on
        /// 200 OK. Offline it does not queue the request; it records AppResources.offlineMode and
        /// returns false. This method only ever sets HasErrorService to true, never back to false.
        /// </summary>
        internal async Task<bool> ActivatePlan(int idPlan)
        {

            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    // ConfigureAwait(false) lets the code after this await, including the Settings
                    // writes below, run on a thread-pool thread instead of the caller's context.
                    var response = await Client.PostAsync(GetUrlApi($"plans/{idPlan}/activate"), null).ConfigureAwait(false);
                    ChechSession(response.StatusCode);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        // A 500 stores the server's response text as the error message. Other
                        // non-OK codes return false without touching Settings, so the previous
                        // message stays there.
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
            catch (Exception)
            {
                Settings.HasErrorService = true;
                Settings.MessageErrorservice = AppResources.timeOut;
                return false;
            }

        }

        /// <summary>
        /// Activates a plan along with a chosen set of its tasks. Each task id is sent as a
        /// PlannedTask carrying only its Id, serialized by GetContent. The status handling matches
        /// ActivatePlan: true only on 200, the server text on 500, and false for other codes.
        /// </summary>
        internal async Task<bool> ActivatePlanWithTasksAsync(int idPlan, List<int> idTasks)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var plannedTasks = new List<PlannedTask>();
                    // An empty idTasks posts an empty array. A null idTasks makes Select throw,
                    // which the catch reports as a timeout.
                    plannedTasks = idTasks.Select(t => new PlannedTask { Id = t }).ToList();
                    var response = await Client.PostAsync(GetUrlApi($"plans/{idPlan}/activateWithTasks"), GetContent(plannedTasks));
                    ChechSession(response.StatusCode);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            // The error body is read with a blocking .Result here, unlike the
                            // awaited read in ActivatePlan.
                            Settings.MessageErrorservice = response.Content.ReadAsStringAsync().Result;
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
            catch (Exception)
            {
                Settings.HasErrorService = true;
                Settings.MessageErrorservice = AppResources.timeOut;
                return false;
            }

        }

        /// <summary>
        /// Marks an activated plan as complete. After a 200 it removes this plan's locally stored
        /// chat responses, since the plan is finished. The offline and exception paths report
        /// through Settings like the other write methods.
        /// </summary>
        internal async Task<bool> CompletePlan(int idPlan)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.PostAsync(GetUrlApi($"plans/activated/{idPlan}/complete"), null);
                    ChechSession(response.StatusCode);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            // The call's result is not awaited here, so true is returned without
                            // waiting for the local chat data to be removed; CancelPlan awaits the
                            // same call.
                            App.Database.DeleteAllChatResponses(idPlan);
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = response.Content.ReadAsStringAsync().Result;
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

        /// <summary>
        /// Cancels an activated plan, sending cancelRequest as the JSON body through GetContent. On
        /// 200 it awaits removal of the plan's cached chat responses before returning true.
        /// </summary>
        internal async Task<bool> CancelPlan(int idPlan, CancelRequest cancelRequest)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.PostAsync(GetUrlApi($"plans/activated/{idPlan}/cancel"), GetContent(cancelRequest));
                    ChechSession(response.StatusCode);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            await App.Database.DeleteAllChatResponses(idPlan);
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = response.Content.ReadAsStringAsync().Result;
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
            catch (Exception)
            {
                Settings.HasErrorService = true;
                Settings.MessageErrorservice = AppResources.timeOut;
                return false;
            }



        }

        /// <summary>
        /// Loads the history log of an activated plan between from and to, optionally for one
        /// group. Both bounds go to UTC, are sent in the "s" sortable format (date and time to the
        /// second, no offset), and then filter the result on the client as well. The filter matters
        /// offline, where the cache holds the last fetched body for this plan regardless of range
        /// or group.
        /// </summary>
        internal async Task<List<LogViewModel>> GetHistoryActivatedPlanById(int id, DateTime from, DateTime to, int groupId = 0)
        {
            try
            {
                var dateFrom = (from).ToUniversalTime();
                var dateTo = (to).ToUniversalTime();
                var restString = string.Empty;
                // Only a positive groupId adds the GroupId parameter; 0 (the default) or a
                // negative value asks for all groups.
                if (groupId > 0)
                {
                    restString = string.Format("plans/activated/{0}/history?dateFrom={1:s}&dateTo={2:s}&GroupId={3}", id, dateFrom, dateTo, groupId);
                }
                else
                {
                    restString = string.Format("plans/activated/{0}/history?dateFrom={1:s}&dateTo={2:s}", id, dateFrom, dateTo);
                }
                List<LogViewModel> historyList = new List<LogViewModel>();
                var jsonListLog = string.Empty;

                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi(restString));
                    ChechSession(response.StatusCode);
                    jsonListLog = await response.Content.ReadAsStringAsync();
                    // The cache key is the plan id plus GetHistoryActivatedPlanById only, so a new
                    // fetch with any range or group overwrites the previous snapshot.
                    await App.Database.SaveJsonResponseHistoryByPlanAsync(jsonListLog, id, TypeResponse.GetHistoryActivatedPlanById);
                }
                else
                {
                    var res = await App.Database.GetResponseHistoryByPlanAsync(id, TypeResponse.GetHistoryActivatedPlanById);
                    jsonListLog = res.JsonResponse;
                }
                var listBefore = new List<LogModel>();
                var result = JsonConvert.DeserializeObject<List<LogModel>>(jsonListLog, jsonSerializerSettings);
                // Only entries whose UTC time falls between dateFrom and dateTo, both shifted to
                // UTC, are kept.
                listBefore.AddRange(result.FindAll(item => item.Date.ToUniversalTime() >= dateFrom && item.Date.ToUniversalTime() <= dateTo));
                // Each log entry falls back to ApiConstants.NoPic when it has no user or the user
                // has no photo URL, and the Description is taken from KeyResource as it stands.
                return listBefore.Select(l => new LogViewModel
                {
                    Id = l.Id,
                    ProfilePhotoUrl = l.User != null ? (string.IsNullOrEmpty(l.User.ProfilePhotoUrl) ? ApiConstants.NoPic : l.User.ProfilePhotoUrl) : ApiConstants.NoPic,
                    Date = l.Date,
                    Description = l.KeyResource,
                    GroupList = l.GroupList,
                }).ToList();
            }
            catch (Exception)
            {
                return new List<LogViewModel>();
            }
        }
        /// <summary>
        /// Same request building and mapping as GetHistoryActivatedPlanById but for a plan rather
        /// than an activated instance. There is no client-side date filter, so offline it returns
        /// every cached entry whatever range is asked for.
        /// </summary>
        internal async Task<List<LogViewModel>> GetHistoryPlanById(int id, DateTime from, DateTime to, int groupId = 0)
        {
            try
            {
                var dateFrom = (from).ToUniversalTime();
                var dateTo = (to).ToUniversalTime();
                var restString = string.Empty;
                if (groupId > 0)
                {
                    restString = string.Format("plans/{0}/history?dateFrom={1:s}&dateTo={2:s}&GroupId={3}", id, dateFrom, dateTo, groupId);
                }
                else
                {
                    restString = string.Format("plans/{0}/history?dateFrom={1:s}&dateTo={2:s}", id, dateFrom, dateTo);
                }
                List<LogViewModel> historyList = new List<LogViewModel>();
                var jsonListLog = string.Empty;

                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    // ConfigureAwait(false) is used throughout this method, so the mapping after
                    // these awaits may run off the caller's context.
                    var response = await Client.GetAsync(GetUrlApi(restString)).ConfigureAwait(false);
                    ChechSession(response.StatusCode);
                    jsonListLog = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    await App.Database.SaveJsonResponseHistoryByPlanAsync(jsonListLog, id, TypeResponse.GetHistoryPlanById).ConfigureAwait(false);
                }
                else
                {
                    var res = await App.Database.GetResponseHistoryByPlanAsync(id, TypeResponse.GetHistoryPlanById).ConfigureAwait(false);
                    jsonListLog = res.JsonResponse;
                }
                var result = JsonConvert.DeserializeObject<List<LogModel>>(jsonListLog, jsonSerializerSettings);

                return result.Select(l => new LogViewModel
                {
                    Id = l.Id,
                    ProfilePhotoUrl = l.User != null ? (string.IsNullOrEmpty(l.User.ProfilePhotoUrl) ? ApiConstants.NoPic : l.User.ProfilePhotoUrl) : ApiConstants.NoPic,
                    Date = l.Date,
                    Description = l.KeyResource,
                    GroupList = l.GroupList,
                }).ToList();
            }
            catch (Exception)
            {
                return new List<LogViewModel>();
            }
        }
        /// <summary>
        /// Lists the groups of a plan as unselected GroupViewModels. isInactive picks between the
        /// plan endpoint and the activated-plan endpoint. Any failure gives an empty list.
        /// </summary>
        internal async Task<List<GroupViewModel>> GetGroupsPlanById(int idPlan, bool isInactive)
        {
            try
            {
                var jsonListLog = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    if (isInactive)
                    {
                        var response = await Client.GetAsync(GetUrlApi($"plans/{idPlan}/groups")).ConfigureAwait(false);
                        ChechSession(response.StatusCode);
                        jsonListLog = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    }
                    else
                    {
                        // This branch reads the body straight from the response without passing
                        // the status code to ChechSession.
                        jsonListLog = await (await Client.GetAsync(GetUrlApi($"plans/activated/{idPlan}/groups"))).Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                    // Both branches save under the same key, GetGroupsPlanById plus idPlan, so an
                    // offline read cannot tell whether the cached groups came from the plan or the
                    // activated-plan endpoint.
                    await App.Database.SaveJsonResponseHistoryByPlanAsync(jsonListLog, idPlan, TypeResponse.GetGroupsPlanById).ConfigureAwait(false);
                }
                else
                {
                    var res = await App.Database.GetResponseHistoryByPlanAsync(idPlan, TypeResponse.GetGroupsPlanById).ConfigureAwait(false);
                    jsonListLog = res.JsonResponse;
                }
                var result = JsonConvert.DeserializeObject<List<Group>>(jsonListLog, jsonSerializerSettings);
                return result.Select(g => new GroupViewModel
                {
                    Id = g.Id,
                    GroupName = g.Name,
                    IsSelected = false
                }).ToList();
            }
            catch (Exception)
            {
                return new List<GroupViewModel>();

            }
        }
        /// <summary>
        /// Lists the client's activated plans, newest activation first. Mapping goes through
        /// MapActivatedPlanToPlanViewModel, so one plan with no ActivationDate or ActivatedBy
        /// throws there and the whole result becomes an empty list.
        /// </summary>
        public async Task<List<PlanViewModel>> GetActivePlansAsync()
        {
            try
            {
                planModels = new List<PlanViewModel>();
                var jsonListPlans = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"clients/{Settings.IdClient}/plans/activated"));
                    ChechSession(response.StatusCode);
                    jsonListPlans = await response.Content.ReadAsStringAsync();
                    await App.Database.SaveJsonResponseAsync(jsonListPlans, TypeResponse.ActivatedPlan);
                }
                else
                {
                    jsonListPlans = (await App.Database.GetResponseAsync(TypeResponse.ActivatedPlan)).JsonResponse;
                }
                var result = JsonConvert.DeserializeObject<List<ActivatedPlan>>(jsonListPlans, jsonSerializerSettings);

                foreach (var item in result)
                {
                    planModels.Add(MapActivatedPlanToPlanViewModel(item));
                }
            }

            catch (Exception)
            {
                planModels = new List<PlanViewModel>();
            }

            // Sorting by StartTime descending puts the most recently activated plan first.
            return planModels.OrderByDescending(p => p.StartTime).ToList();

        }
        /// <summary>
        /// Lists the client's completed plans, most recently finished first. It uses the shared
        /// mapper and then sets FinishTime from CompletionDate. Failures give an empty list.
        /// </summary>
        public async Task<List<PlanViewModel>> GetCompletedPlansAsync()
        {
            try
            {
                planModels = new List<PlanViewModel>();
                var jsonListPlans = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"clients/{Settings.IdClient}/plans/activated/completed"));
                    ChechSession(response.StatusCode);
                    jsonListPlans = await response.Content.ReadAsStringAsync();
                    await App.Database.SaveJsonResponseAsync(jsonListPlans, TypeResponse.GetCompletedPlans);
                }
                else
                {
                    jsonListPlans = (await App.Database.GetResponseAsync(TypeResponse.GetCompletedPlans)).JsonResponse;
                }
                var result = JsonConvert.DeserializeObject<List<ActivatedPlan>>(jsonListPlans, jsonSerializerSettings);
                foreach (var item in result)
                {
                    var mapped = MapActivatedPlanToPlanViewModel(item);
                    mapped.FinishTime = item.CompletionDate;
                    planModels.Add(mapped);
                }
            }

            catch (Exception)
            {
                planModels = new List<PlanViewModel>();
            }

            // In a descending sort a null FinishTime counts as smaller than any date, so plans
            // without a completion date end up last.
            return planModels.OrderByDescending(p => p.FinishTime).ToList();
        }

        /// <summary>
        /// Lists the client's cancelled plans. It adds CancellationReason and uses CancellationDate
        /// as FinishTime, so the descending sort puts the latest cancellation first.
        /// </summary>
        public async Task<List<PlanViewModel>> GetCancelledPlansAsync()
        {
            try
            {
                planModels = new List<PlanViewModel>();
                var jsonListPlans = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"clients/{Settings.IdClient}/plans/activated/cancelled"));
                    ChechSession(response.StatusCode);
                    jsonListPlans = await response.Content.ReadAsStringAsync();
                    await App.Database.SaveJsonResponseAsync(jsonListPlans, TypeResponse.GetCancelledPlans);
                }
                else
                {
                    jsonListPlans = (await App.Database.GetResponseAsync(TypeResponse.GetCancelledPlans)).JsonResponse;
                }
                var result = JsonConvert.DeserializeObject<List<ActivatedPlan>>(jsonListPlans, jsonSerializerSettings);
                foreach (var item in result)
                {
                    var mapped = MapActivatedPlanToPlanViewModel(item);
                    mapped.CancellationReason = item.CancellationReason;
                    mapped.FinishTime = item.CancellationDate;
                    planModels.Add(mapped);
                }
            }

            catch (Exception)
            {
                planModels = new List<PlanViewModel>();
            }

            return planModels.OrderByDescending(p => p.FinishTime).ToList();
        }

        /// <summary>
        /// Shared mapping for the plan-list methods. ActivationDate.Value and ActivatedBy.FullName
        /// are read without null checks, while CompletedBy and CancelledBy may be null and then
        /// give a null name.
        /// </summary>
        private PlanViewModel MapActivatedPlanToPlanViewModel(ActivatedPlan item)
        {
            PlanViewModel planModel = new PlanViewModel
            {
                Id = item.Id,
                Order = item.Plan.Order,
                Name = item.Name,
                Description = item.Description,
                Icon = item.Type != null ? $"t{(int)item.Type.Value}.png" : ApiConstants.NoIcon,
                StartTime = item.ActivationDate.Value,
                CancelTime = item.CancellationDate,
                ActivatedBy = item.ActivatedBy.FullName,
                CompletedBy = item.CompletedBy?.FullName,
                CancelledBy = item.CancelledBy?.FullName,
                HasOverdueTasks = item.OverdueTasksCount > 0,
                HasAssistances = item.AssistanceRequiredTasksCount > 0,
                NeedAssistanceTasks = item.AssistanceRequiredTasksCount,
                InProgressTasks = item.InProgressTasksCount,
                ToDoTasks = item.ActiveTasksCount - (item.InProgressTasksCount + item.CompletedTasksCount),
                OverdueTasks = item.OverdueTasksCount,
                Progress = item.ActiveTasksCount > 0 ? (double)item.CompletedTasksCount / item.ActiveTasksCount : 0,
                TotalTasks = item.TaskCount,
                TotalActiveTasks = item.ActiveTasksCount,
                DoneTasks = item.CompletedTasksCount,
                State = (int)item.Status,
                Repetitive = item.Repetitive,
                RepetitiveInstance = item.RepetitiveInstance,
                RepeatAt = item.RepeatAt,
                Periodicity = item.Periodicity,
                RepeatEnabled = item.RepeatEnabled
            };
            return planModel;
        }
        /// <summary>
        /// Loads one activated plan with every counter, its closing details and its full task list
        /// from GetPlanTasks. It is cached by plan id through SaveJsonResponsePlanAsync. Any
        /// failure, including the missing dates below, is rethrown as PlanServicesException tagged
        /// "GetActivePlanByIdAsync:" and the id.
        /// </summary>
        public async Task<PlanViewModel> GetActivePlanByIdAsync(int idPlan)
        {
            try
            {
                PlanViewModel activePlan = new PlanViewModel();
                var jsonPlan = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"plans/activated/{idPlan}/"));
                    ChechSession(response.StatusCode);
                    jsonPlan = await response.Content.ReadAsStringAsync();
                    await App.Database.SaveJsonResponsePlanAsync(jsonPlan, idPlan);
                }
                else
                {
                    jsonPlan = (await App.Database.GetResponsePlanByIdAsync(idPlan)).JsonResponse;
                }
                var result = JsonConvert.DeserializeObject<ActivatedPlan>(jsonPlan, jsonSerializerSettings);

                activePlan = new PlanViewModel
                {
                    Id = result.Id,
                    Order = result.Plan.Order,
                    ActivatedFromId = result.Plan.Id,
                    Name = result.Name,
                    Description = result.Description,
                    Icon = result.Type != null ? $"t{(int)result.Type.Value}.png" : ApiConstants.NoIcon,
                    StartTime = result.ActivationDate,
                    FinishTime = result.CompletionDate,
                    CancelTime = result.CancellationDate,
                    ActivatedBy = result.ActivatedBy.FullName,
                    CompletedBy = result.CompletedBy?.FullName,
                    CancelledBy = result.CancelledBy?.FullName,
                    CancellationReason = result.CancellationReason,
                    HasAssistances = result.AssistanceRequiredTasksCount > 0,
                    NeedAssistanceTasks = result.AssistanceRequiredTasksCount,
                    InProgressTasks = result.InProgressTasksCount,
                    ToDoTasks = result.ActiveTasksCount - (result.InProgressTasksCount + result.CompletedTasksCount),
                    OverdueTasks = result.OverdueTasksCount,
                    OverdueInProgressTasks = result.OverdueInProgressTasksCount,
                    OverdueCompletedTasks = result.OverdueCompletedTasksCount,
                    Progress = result.ActiveTasksCount > 0 ? (double)result.CompletedTasksCount / result.ActiveTasksCount : 0,
                    TotalTasks = result.TaskCount,
                    TotalActiveTasks = result.ActiveTasksCount,
                    TotalInActiveTasks = Convert.ToInt32(result.InactiveTasksCount), 
                    DoneTasks = result.CompletedTasksCount,
                    State = (int)result.Status,
                    HasDocuments = result.DocumentList?.Count() > 0 ? true : false,
                    CompletionElapsedTime = result.CompletionElapsedTime, 
                    CancellationElapsedTime = result.CancellationElapsedTime,
                    RepeatAt = result.RepeatAt,
                    Repetitive = result.Repetitive,
                    Periodicity = result.Periodicity,
                    RepeatEnabled = result.RepeatEnabled
            };

                // This picks the reference time used as EndTime for tasks that never finished: the
                // completion date for a completed plan, the cancellation date for a cancelled one,
                // and now otherwise. A completed plan with no CompletionDate makes .Value throw.
                DateTime cancellTimeOrCompletedTime = DateTime.Now;
                switch (result.Status)
                {
                    case PlanStatus.Completed:
                        cancellTimeOrCompletedTime = result.CompletionDate.Value;
                        break;
                    case PlanStatus.Cancelled:
                        cancellTimeOrCompletedTime = result.CancellationDate.Value;
                        break;
                    default:
                        cancellTimeOrCompletedTime = DateTime.Now;
                        break;
                }

                // Tasks come from the resume endpoint with no status filter, so every task of the
                // plan is included.
                activePlan.Tasks = await GetPlanTasks(result.Id, result.Status, cancellTimeOrCompletedTime);

                return activePlan;
            }
            catch (Exception ex)
            {
                throw new PlanServicesException($"GetActivePlanByIdAsync:{idPlan}", ex);
            }
        }

        /// <summary>
        /// Same request, cache slot and mapping as GetActivePlanByIdAsync, so a call to either
        /// refreshes the other's offline data. The differences are that only tasks with status
        /// PlanTaskStatus.Inactive are kept, and that failures return an empty PlanViewModel
        /// instead of throwing.
        /// </summary>
        public async Task<PlanViewModel> GetInactivePlanByIdAsync(int idPlan)
        {
            try
            {
                PlanViewModel activePlan = new PlanViewModel();
                var jsonPlan = string.Empty;
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"plans/activated/{idPlan}/"));
                    ChechSession(response.StatusCode);
                    jsonPlan = await response.Content.ReadAsStringAsync();
                    await App.Database.SaveJsonResponsePlanAsync(jsonPlan, idPlan);
                }
                else
                {
                    jsonPlan = (await App.Database.GetResponsePlanByIdAsync(idPlan)).JsonResponse;
                }
                var result = JsonConvert.DeserializeObject<ActivatedPlan>(jsonPlan, jsonSerializerSettings);

                activePlan = new PlanViewModel
                {
                    Id = result.Id,
                    Order = result.Plan.Order,
                    ActivatedFromId = result.Plan.Id,
                    Name = result.Name,
                    Description = result.Description,
                    Icon = result.Type != null ? $"t{(int)result.Type.Value}.png" : ApiConstants.NoIcon,
                    StartTime = result.ActivationDate,
                    FinishTime = result.CompletionDate,
                    CancelTime = result.CancellationDate,
                    ActivatedBy = result.ActivatedBy.FullName,
                    CompletedBy = result.CompletedBy?.FullName,
                    CancelledBy = result.CancelledBy?.FullName,
                    CancellationReason = result.CancellationReason,
                    HasAssistances = result.AssistanceRequiredTasksCount > 0,
                    NeedAssistanceTasks = result.AssistanceRequiredTasksCount,
                    InProgressTasks = result.InProgressTasksCount,
                    ToDoTasks = result.ActiveTasksCount - (result.InProgressTasksCount + result.CompletedTasksCount),
                    OverdueTasks = result.OverdueTasksCount,
                    OverdueInProgressTasks = result.OverdueInProgressTasksCount,
                    OverdueCompletedTasks = result.OverdueCompletedTasksCount,
                    Progress = result.ActiveTasksCount > 0 ? (double)result.CompletedTasksCount / result.ActiveTasksCount : 0,
                    TotalTasks = result.TaskCount,
                    TotalActiveTasks = result.ActiveTasksCount,
                    TotalInActiveTasks = Convert.ToInt32(result.InactiveTasksCount),
                    DoneTasks = result.CompletedTasksCount,
                    State = (int)result.Status,
                    HasDocuments = result.DocumentList?.Count() > 0 ? true : false,
                    CompletionElapsedTime = result.CompletionElapsedTime,
                    CancellationElapsedTime = result.CancellationElapsedTime,
                    RepeatAt = result.RepeatAt,
                    Repetitive = result.Repetitive,
                    Periodicity = result.Periodicity,
                    RepeatEnabled = result.RepeatEnabled
                };

                DateTime cancellTimeOrCompletedTime = DateTime.Now;
                switch (result.Status)
                {
                    case PlanStatus.Completed:
                        cancellTimeOrCompletedTime = result.CompletionDate.Value;
                        break;
                    case PlanStatus.Cancelled:
                        cancellTimeOrCompletedTime = result.CancellationDate.Value;
                        break;
                    default:
                        cancellTimeOrCompletedTime = DateTime.Now;
                        break;
                }

                // Passing PlanTaskStatus.Inactive makes GetPlanTasks keep only tasks whose integer
                // Status equals that enum's value.
                activePlan.Tasks = await GetPlanTasks(result.Id, result.Status, cancellTimeOrCompletedTime, PlanTaskStatus.Inactive);

                return activePlan;
            }
            catch (Exception)
            {
                // On failure an empty PlanViewModel is returned rather than an exception, so
                // callers must handle a view model with default values.
                return new PlanViewModel();
            }
        }

        /// <summary>
        /// Loads either the active or the inactive tasks of an activated plan. The two lists are
        /// cached separately under ActiveTasks and InactiveTasks for the plan id. statusPlan and
        /// cancellCompletedTime are passed through to the mapper to fill EndTime. Any failure gives
        /// an empty list.
        /// </summary>
        public async Task<List<TaskViewModel>> GetTaskActivePlan(int id, bool activeTask = true, PlanStatus statusPlan = PlanStatus.NotAvailable, DateTime? cancellCompletedTime = null)
        {
            List<TaskViewModel> activedTasks = new List<TaskViewModel>();
            try
            {

                var jsonListTasks = string.Empty;

                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    // activeTask picks both the endpoint and the cache key, so the offline branch
                    // below must use the same flag to find the matching snapshot.
                    if (activeTask)
                    {
                        var response = await Client.GetAsync(GetUrlApi($"plans/activated/{id}/tasks/active"));
                        ChechSession(response.StatusCode);
                        jsonListTasks = await response.Content.ReadAsStringAsync();
                        await App.Database.SaveJsonResponseTaskByPlanAsync(jsonListTasks, id, TypeResponse.ActiveTasks);
                    }
                    else
                    {
                        var response = await Client.GetAsync(GetUrlApi($"plans/activated/{id}/tasks/inactive"));
                        ChechSession(response.StatusCode);
                        jsonListTasks = await response.Content.ReadAsStringAsync();
                        await App.Database.SaveJsonResponseTaskByPlanAsync(jsonListTasks, id, TypeResponse.InactiveTasks);

                    }
                }
                else
                {
                    if (activeTask)
                    {
                        jsonListTasks = (await App.Database.GetResponseTasksByPlanAsync(id, TypeResponse.ActiveTasks)).JsonResponse;
                    }
                    else
                    {
                        var res = await App.Database.GetResponseTasksByPlanAsync(id, TypeResponse.InactiveTasks);
                        jsonListTasks = res.JsonResponse;
                    }
                }

                var result = JsonConvert.DeserializeObject<List<TaskModel>>(jsonListTasks, jsonSerializerSettings);
                // With the default statusPlan NotAvailable the mapper never substitutes
                // cancellCompletedTime, so EndTime is just each task's CompletionDate.
                activedTasks.AddRange(result.Select(item => MapTaskModelToTaskViewModel(item, statusPlan, cancellCompletedTime)).ToList());
            }
            catch (Exception)
            {
                activedTasks = new List<TaskViewModel>();
            }

            return activedTasks;
        }

        /// <summary>
        /// Loads every task of an activated plan from the resume endpoint, optionally keeping only
        /// one PlanTaskStatus. It is cached per plan id without a TypeResponse, through a separate
        /// save method and a matching read overload. Any failure gives an empty list.
        /// </summary>
        public async Task<List<TaskViewModel>> GetPlanTasks(int id, PlanStatus statusPlan = PlanStatus.NotAvailable, DateTime? cancellCompletedTime = null, PlanTaskStatus? planTaskStatus = null)
        {
            List<TaskViewModel> activedTasks = new List<TaskViewModel>();
            try
            {

                var jsonListTasks = string.Empty;

                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"plans/activated/{id}/tasks/resume"));
                    ChechSession(response.StatusCode);
                    jsonListTasks = await response.Content.ReadAsStringAsync();
                    await App.Database.SaveJsonResponseTaskByPlanAsyncTest(jsonListTasks, id);
                }
                else
                {
                    jsonListTasks = (await App.Database.GetResponseTasksByPlanAsync(id)).JsonResponse;
                }

                var result = JsonConvert.DeserializeObject<List<TaskModel>>(jsonListTasks, jsonSerializerSettings);
                // A null planTaskStatus keeps every task. Otherwise a task's integer Status is
                // compared with the enum's value, so a task with status 1 passes a filter whose
                // underlying value is 1.
                activedTasks.AddRange(planTaskStatus != null ? 
                    result.Where(x => x.Status == (int)planTaskStatus).Select(item => MapTaskModelToTaskViewModel(item, statusPlan, cancellCompletedTime)).ToList() :
                    result.Select(item => MapTaskModelToTaskViewModel(item, statusPlan, cancellCompletedTime)).ToList());
            }
            catch (Exception)
            {
                activedTasks = new List<TaskViewModel>();
            }

            return activedTasks;
        }

        /// <summary>
        /// Turns one task into its view model. For a completed or cancelled plan, a task with no
        /// CompletionDate takes the plan's closing time as EndTime. A null UserList or GroupList
        /// throws here, and the calling method's catch then empties its whole list.
        /// </summary>
        private TaskViewModel MapTaskModelToTaskViewModel(TaskModel item, PlanStatus statusPlan, DateTime? cancellCompletedTime)
        {
            DateTime? endTime = item.CompletionDate;
            // Example: in a cancelled plan, a task without a completion date gets EndTime equal to
            // the cancellation time passed in, while a task completed earlier keeps its own date.
            // In an active plan EndTime stays as CompletionDate, null or not.
            if (statusPlan == PlanStatus.Completed || statusPlan == PlanStatus.Cancelled)
            {
                if (!item.CompletionDate.HasValue)
                {
                    endTime = cancellCompletedTime;
                }
            }

            var taskModel = new TaskViewModel
            {
                Id = item.Id,
                AutoActivate = item.AutoActivate,
                State = item.Status,
                ColorBarStatus = item.Status,
                Name = item.Title,
                CompletedUser = item.CompletedByUser != null ? item.CompletedByUser.FullName : string.Empty,
                Description = item.Description,
                AssignedUsersList = item.UserList.Select(u => new ProfileViewModel
                {
                    Id = u.Id,
                    PicUrl = string.IsNullOrEmpty(u.ProfilePhotoUrl) ? ApiConstants.NoPic : u.ProfilePhotoUrl
                }).ToList(),
                ActivationTime = item.ActivationDate,
                StartTime = item.InProgressDate,
                EndTime = endTime,
                CompletionTime = item.CompletionTime,
                Tags = item.TagList,
                IsOverDue = item.IsOverdue,
                ShowActivateOn = item.Status == 1 && ((item.Schedule.HasValue && !item.Repetitive) || item.RepetitiveInstance),
                ShowActivateRepOn = item.Status == 1 && (item.Schedule.HasValue && item.Repetitive) && (!item.RepetitiveInstance),
                NeedAssitence = item.AssistanceRequired,
                IsSelected = false,
                ShowToComplete = item.CompletionTime != null && item.CompletionTime > 0 ? true : false,
                UserConfirmation = item.UserConfirmation,
                TotalChatMessages = item.TotalChatMessages,
                TotalUnreadChatMessages = item.TotalUnreadChatMessages,
                GroupList = item.GroupList.Select(g => new GroupViewModel
                {
                    Id = g.Id,
                    GroupName = g.Name
                }).ToList(),
                Repetitive = item.Repetitive,
                RepetitiveInstance = item.RepetitiveInstance,
                RepeatAt = item.RepeatAt,
                RepeatEnabled = item.RepeatEnabled,
                Periodicity = item.Periodicity,
                Schedule = (item.Repetitive || (item.Status == 1 && !item.Repetitive) || (item.Status == 1 && item.Repetitive && item.RepeatEnabled && item.RepetitiveInstance) || (item.Status == 1 && item.Repetitive && !item.RepetitiveInstance)) ? item.Schedule : null,
                TotalUsers = item.TotalUsers
            };

            return taskModel;
        }

        #endregion
    }
}
