/*
 * Wraps a SignalR hub connection for group chat. InitAsync negotiates over HTTP using the user id
 * header, builds a connection with automatic reconnect, starts it, and turns incoming group
 * messages into MessageGroupReceivedHandler events. Connection state changes are relayed through
 * the Reconnecting, Reconnected and Closed events. Sending messages and joining or leaving groups
 * go through HTTP POSTs to the host API, not through the hub. AddToGroupAsync and
 * RemoveToGroupAsync use client without a null check, so InitAsync or a send method must have
 * created it first.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using zenvevan.Core.Helpers;
using zenvevan.Models.Chat;
using zenvevan.Models.Constants;

namespace zenvevan.Core.ApiServices
{
    [SuppressMessage("ReSharper", "AccessToStaticMemberViaDerivedType")]
    public class SignalRService
    {
        public string ConnectionToken { get; set; }

        private HttpClient client;
        private HubConnection hubConnection;
        /// <summary>
        /// Lets one InitAsync run at a time, so concurrent calls do not interleave header changes
        /// and connection builds.
        /// </summary>
        private readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        public event EventHandler<MessageSignalR> MessageGroupReceivedHandler;
        public event EventHandler<string> Reconnected;
        public event EventHandler<Exception> Reconnecting;
        public event EventHandler<Exception> Closed;

        public async Task InitAsync(string userId)
        {
            await semaphoreSlim.WaitAsync();

            try
            {
                if (client == null)
                    client = new HttpClient();

                // Removing before adding leaves exactly one value, the latest userId, on a reused
                // client.
                client.DefaultRequestHeaders.Remove("x-ms-client-principal-id");
                client.DefaultRequestHeaders.Add("x-ms-client-principal-id", userId);

                // The negotiate response carries the hub URL and access token used to build the
                // connection.
                var response = await client.GetStringAsync(ApiConstants.HostName+"/api/negotiate");

                var negotiateInfo = JsonConvert.DeserializeObject<NegotiateInfo>(response);

                hubConnection = new HubConnectionBuilder()
                                .WithUrl(negotiateInfo.Url, configuration =>
                                {
                                    // Every connect and reconnect gets the same negotiated token.
                                    configuration.AccessTokenProvider = () => Task.Run(() => negotiateInfo.AccessToken);
                                })
                                .WithAutomaticReconnect()
                                .Build();

                // The handlers are attached before StartAsync, so state changes during start are
                // relayed.
                hubConnection.Closed += HubConnectionOnClosed;
                hubConnection.Reconnecting += HubConnectionOnReconnecting;
                hubConnection.Reconnected += HubConnectionOnReconnected;

                await hubConnection.StartAsync();

                // ConnectionId is only set once the connection has started.
                ConnectionToken = hubConnection.ConnectionId;

                hubConnection.On<object>(ApiConstants.GroupMessageName, message =>
                {
                    // The payload arrives as an object, is turned back into JSON text, and is
                    // parsed with dates converted to local time. This pairs with the UTC
                    // serialization used when sending.
                    var messageSignalR = JsonConvert.DeserializeObject<MessageSignalR>(message.ToString(),
                        new JsonSerializerSettings
                        {
                            DateTimeZoneHandling = DateTimeZoneHandling.Local
                        });

                    MessageGroupReceivedHandler?.Invoke(this, messageSignalR);
                });
            }
            finally
            {
                // Releasing in finally means a failed negotiation or start does not block later
                // InitAsync calls.
                semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// This handler and the two below only forward hub connection events to this class's public
        /// events.
        /// </summary>
        private Task HubConnectionOnReconnecting(Exception exception)
        {
            Reconnecting?.Invoke(this, exception);
            return Task.CompletedTask;
        }

        private Task HubConnectionOnClosed(Exception exception)
        {
            Closed?.Invoke(this, exception);
            return Task.CompletedTask;
        }

        private Task HubConnectionOnReconnected(string args)
        {
            Reconnected?.Invoke(this, args);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unsubscribes first so that stopping does not raise Closed to listeners. Any error,
        /// including calling it when hubConnection is already null, is written to the console and
        /// swallowed.
        /// </summary>
        public async Task DisconnectAsync()
        {
            try
            {
                hubConnection.Closed -= HubConnectionOnClosed;
                hubConnection.Reconnected -= HubConnectionOnReconnected;
                hubConnection.Reconnecting -= HubConnectionOnReconnecting;

                await hubConnection.StopAsync();
                await hubConnection.DisposeAsync();
                hubConnection = null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Posts with an empty body. The returned task is not checked for a success status.
        /// </summary>
        public Task AddToGroupAsync(string username, string groupName) => client.PostAsync(ApiConstants.HostName+$"/api/group/{groupName}/add/{username}", null);

        public Task RemoveToGroupAsync(string username, string groupName) => client.PostAsync(ApiConstants.HostName + $"/api/group/{groupName}/remove/{username}", null);

        /// <summary>
        /// Any failure, including a non-success status raised by EnsureSuccessStatusCode, is
        /// rethrown wrapped in SignalRServiceException.
        /// </summary>
        public async Task SendMessageGroupAsync(string groupName, string username, string message,
            DateTime dateTime)
        {
            try
            {
                var sendMessage = new StringContent(JsonConvert.SerializeObject(new MessageSignalR
                {
                    IdUser = Settings.IdUser,
                    Name = username,
                    Text = message,
                    ProfileImage = Settings.ProfileImage,
                    DateMessage = dateTime,
                    HasDocument = false,
                    IsImage = false,
                    FileName = string.Empty,
                    FileUrl = string.Empty
                }, new JsonSerializerSettings
                {
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc
                }),
                    System.Text.Encoding.UTF8, "application/json");

                if (client == null)
                    client = new HttpClient();

                (await client.PostAsync(ApiConstants.HostName + $"/api/sendMessage/group/{groupName}", sendMessage).ConfigureAwait(false)).EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                throw new SignalRServiceException(e);
            }
        }

        public async Task SendDocumentGroupAsync(string groupName, string username, string fileName,
            string fileUrl, DateTime dateTime, bool isImage)
        {
            // Unlike SendMessageGroupAsync, errors here are not wrapped. The text is fixed, and
            // isImage sets exactly one of HasDocument and IsImage.
            var sendMessage = new StringContent(JsonConvert.SerializeObject(new MessageSignalR
            {
                IdUser = Settings.IdUser,
                Name = username,
                Text = "Document",
                ProfileImage = Settings.ProfileImage,
                DateMessage = dateTime,
                HasDocument = !isImage,
                IsImage = isImage,
                FileName = fileName,
                FileUrl = fileUrl
            }, new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            }),
                System.Text.Encoding.UTF8, "application/json");

            if (client == null)
                client = new HttpClient();

            (await client.PostAsync(ApiConstants.HostName + $"/api/sendMessage/group/{groupName}", sendMessage)).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Plan 3 and task 9 give "group-3-9".
        /// </summary>
        public static string GetGroupChatName(int idPlan, int idTask)
        {
            return $"group-{idPlan}-{idTask}";
        }
    }
}
