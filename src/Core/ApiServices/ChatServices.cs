/*
 * Works with the API's chat endpoints for a task. It loads a task's messages from the server when
 * RequestCurrentNetworkState reports true, and otherwise from a JSON copy cached in the local
 * database. It can also fetch messages from other users by code, list shared PDFs and images, post
 * text and file messages, and mark messages as read. Loaded messages become Message items, with a
 * date header inserted whenever the day changes. The last grouped day is kept in
 * Settings.DateChat: GetMessagesByTask resets it and GetNewExternalMessagesByTask continues from
 * it, so the full load should run before incremental ones.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using zenvevan.Core.ApiServices.Base;
using zenvevan.Core.Helpers;
using zenvevan.Data;
using zenvevan.Models;
using zenvevan.Models.Business;
using zenvevan.Models.Chat;
using zenvevan.Models.Constants;
using zenvevan.Models.Users;
using zenvevan.Resources;
using zenvevan.ViewModels;
using File = zenvevan.Models.File;

namespace zenvevan.Core.ApiServices
{
	public class ChatServices : ApiBase
	{
		public ChatServices() : base(ApiConstants.urlBase)
		{

		}

		public async Task<ObservableCollection<Message>> GetMessagesByTask(int idTask, int idPlan)
		{
			try
			{
				// Cache key for this chat; the format receives idPlan first and idTask second.
				string chatGroupName = string.Format(Settings.GroupChatTaskFormat, idPlan, idTask);
				List<ChatMessage> listMessages;
				if (RequestCurrentNetworkState())
				{
					SetToken();
					var response = await Client.GetAsync(GetUrlApi("chat/" + idTask + "/messages"));
					ChechSession(response.StatusCode);

					// A 500 response stores the body as the error text, then throws so the catch
					// below returns an empty collection.
					if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
					{
						Settings.HasErrorService = true;
						Settings.MessageErrorservice = await response.Content.ReadAsStringAsync();
						throw new System.Exception();
					}

					var jsonListMessages = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					listMessages = JsonConvert.DeserializeObject<List<ChatMessage>>(jsonListMessages, jsonSerializerSettings);
					// The cached JSON is rewritten only when the newest message's Code differs
					// from the last code saved for this group, so an unchanged chat causes no
					// database write.
					if (listMessages != null && listMessages.Count > 0)
					{
						var lastCodeFromAPI = listMessages.OrderByDescending(m => m.CreationDate).First().Code;
						var lastCodeFromLocalDB = await App.Database.GetLastMessageCodeAsync(chatGroupName);
						if (lastCodeFromAPI != lastCodeFromLocalDB)
						{
							await App.Database.SaveJsonChatResponseAsync(jsonListMessages, chatGroupName, lastCodeFromAPI, idPlan).ConfigureAwait(false);
						}
					}
				}
				else
				{
					// Here the last saved JSON for the group is used, or an empty list when
					// nothing was cached.
					listMessages = new List<ChatMessage>();
					var messagesFromdb = await App.Database.GetChatResponseByCodeAsync(chatGroupName).ConfigureAwait(false);
					if (messagesFromdb != null)
					{
						listMessages = JsonConvert.DeserializeObject<List<ChatMessage>>(messagesFromdb.JsonResponse, jsonSerializerSettings);
					}
				}

				// A document whose name ends in ApiConstants.PdfExt is flagged as a document and
				// any other document as an image; messages without a document get neither flag.
				var messages = listMessages.Select(m =>
				new Message
				{
					Id = m.Id,
					Code = m.Code,
					User = m.User.FullName,
					Text = m.Message,
					ViewDate = false,
					Image = string.IsNullOrEmpty(m.User.ProfilePhotoUrl) ? ApiConstants.NoPic : m.User.ProfilePhotoUrl,
					DateMessage = m.CreationDate,
					IsMine = m.User.Id == Settings.IdUser,
					HasImage = m.Document != null ? !m.Document.Name.EndsWith(ApiConstants.PdfExt) : false,
					HasDocument = m.Document != null ? m.Document.Name.EndsWith(ApiConstants.PdfExt) : false,
					FileName = m.Document != null ? m.Document.File.Data : string.Empty,
					UrlFile = m.Document != null ? m.Document.FileUrl : string.Empty
				})
				.ToList();

				// Resetting the shared marker starts the grouping fresh instead of continuing from
				// an earlier load.
				Settings.DateChat = string.Empty;
				
				var children = new List<Message>();
				foreach (var message in messages)
				{
					// Headers follow the order in which messages arrive from the API or the cache,
					// so a day that reappears after another day gets a second header.
					if (!message.Date.Equals(Settings.DateChat))
					{
						var date = message.DateMessage.Date;
						// The header is a Message with ViewDate true, the day formatted in
						// Settings.CultureInfo, and the Id and Code of the first message of that
						// day, so Id and Code are not unique in the result.
						var children1 = new Message
						{
							Id = message.Id,
							Code = message.Code,
							User = message.User,
							Image = ApiConstants.NoPic,
							DateMessage = date,
							Text = date.ToString("d MMMM yyyy", Settings.CultureInfo),
							ViewDate = true,
							IsMine = message.IsMine,
							UrlFile = string.Empty,
							HasImage = false,
							HasDocument = false
						};
						children.Add(children1);
						Settings.DateChat = message.Date;
					}

					children.Add(message);
				}

				// Headers carry midnight of their day, so after the descending sort each header
				// follows its day's messages: messages at 15:00 and 09:00 give 15:00, 09:00,
				// header. A message at exactly midnight ties with its header, and the stable sort
				// keeps the header first because it was added first.
				return new ObservableCollection<Message>(children.OrderByDescending(m => m.DateMessage));
			}
			catch
			{
				// Any failure, including the 500 case, yields an empty collection rather than an
				// exception.
				return new ObservableCollection<Message>();
			}
		}

		/// <summary>
		/// Passes code as a query parameter, skips the network check and the cache, and keeps only
		/// messages whose sender is not the current user.
		/// </summary>
		public async Task<ObservableCollection<Message>> GetNewExternalMessagesByTask(int idTask, string code, int idPlan = 0)
		{
			try
			{
				var messages = new ObservableCollection<Message>();

				SetToken();
				var response = await Client.GetAsync(GetUrlApi("chat/" + idTask + "/messages?code=" + code));
				ChechSession(response.StatusCode);

				if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
				{
					Settings.HasErrorService = true;
					Settings.MessageErrorservice = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					throw new System.Exception();
				}

				var stringJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				var chatMessages = JsonConvert.DeserializeObject<List<ChatMessage>>(stringJson, jsonSerializerSettings);
				var externalMessage = chatMessages.Where(m => m.User.Id != Settings.IdUser).
				Select(m =>
				new Message
				{
					Id = m.Id,
					Code = m.Code,
					User = m.User.FullName,
					Image = string.IsNullOrEmpty(m.User.ProfilePhotoUrl) ? ApiConstants.NoPic : m.User.ProfilePhotoUrl,
					DateMessage = m.CreationDate,
					Text = m.Message,
					IsMine = m.User.Id == Settings.IdUser,
					UrlFile = m.Document != null ? m.Document.FileUrl : string.Empty,
					HasImage = m.Document != null ? !m.Document.Name.EndsWith(ApiConstants.PdfExt) : false,
					HasDocument = m.Document != null ? m.Document.Name.EndsWith(ApiConstants.PdfExt) : false
				})
				.OrderByDescending(m => m.DateMessage).ToList();

				// The list is already newest first and Settings.DateChat is not reset, so a header
				// is added only when a message's day differs from the one left by the previous
				// load or the previous message here; the marker ends on the oldest day of this
				// batch.
				foreach (var message in externalMessage)
				{
					if (!message.Date.Equals(Settings.DateChat))
					{
						var date = new System.DateTime(message.DateMessage.Year, message.DateMessage.Month, message.DateMessage.Day);
						var children1 = new Message
						{
							Id = message.Id,
							Code = message.Code,
							User = message.User,
							Image = ApiConstants.NoPic,
							DateMessage = date,
							Text = date.ToString("d MMMM yyyy", Settings.CultureInfo),
							ViewDate = true,
							IsMine = message.IsMine,
							UrlFile = string.Empty,
							HasImage = false,
							HasDocument = false
						};
						messages.Add(children1);
						Settings.DateChat = message.Date;
					}

					messages.Add(message);
				}

				return new ObservableCollection<Message>(messages.OrderByDescending(m => m.DateMessage));
			}
			catch
			{
				return new ObservableCollection<Message>();
			}
		}

		/// <summary>
		/// Lists the PDF attachments of a task's chat by reading all its messages. The status code
		/// is not checked, so an error body that fails to deserialize, or gives null, ends in the
		/// catch with an empty list.
		/// </summary>
		internal async Task<List<DocumentViewModel>> GetDocumentsByChatTask(int idTask)
		{
			try
			{
				var docList = new List<DocumentViewModel>();

				SetToken();
				var response = await Client.GetAsync(GetUrlApi("chat/" + idTask + "/messages"));
				string stringJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				var messages = JsonConvert.DeserializeObject<List<ChatMessage>>(stringJson, jsonSerializerSettings).Where(m => m.Document != null).ToList();
				foreach (var message in messages)
				{
					// This literal check is case-sensitive, so a file named scan.PDF is listed by
					// GetImagesByChatTask instead.
					if (message.Document.Name.EndsWith(".pdf"))
					{
						docList.Add(new DocumentViewModel { Id = message.Document.Id, Name = message.Document.Name, Url = message.Document.FileUrl });
					}
				}
				return docList;
			}
			catch
			{
				return new List<DocumentViewModel>();
			}
		}

		internal async Task<List<DocumentViewModel>> GetImagesByChatTask(int idTask)
		{
			try
			{
				var docList = new List<DocumentViewModel>();

				SetToken();
				var response = await Client.GetAsync(GetUrlApi("chat/" + idTask + "/messages")).ConfigureAwait(false);
				string stringJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				var messages = JsonConvert.DeserializeObject<List<ChatMessage>>(stringJson, jsonSerializerSettings).Where(m => m.Document != null).ToList();
				foreach (var message in messages)
				{
					// Images are all attachments not ending in ".pdf", the complement of
					// GetDocumentsByChatTask.
					if (!message.Document.Name.EndsWith(".pdf"))
					{
						docList.Add(new DocumentViewModel { Id = message.Document.Id, Name = message.Document.Name, Url = message.Document.FileUrl });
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
		/// Posts a text message; returns true only on 200 OK.
		/// </summary>
		public async Task<bool> SendMessage(string message, int idTask, System.DateTime? dateTime = null)
		{
			try
			{
				if (RequestCurrentNetworkState())
				{
					if (!dateTime.HasValue)
					{
						// With no time given, the device's current local time becomes the creation
						// date.
						dateTime = System.DateTime.Now;
					}

					// Each send gets a fresh GUID as its Code, the value that GetMessagesByTask
					// compares with the cached last code.
					var newMessage = new ChatMessage()
					{
						Message = message,
						Task = new TaskModel { Id = idTask },
						User = new User { Id = Settings.IdUser },
						Code = System.Guid.NewGuid().ToString(),
						CreationDate = dateTime.Value,
					};

					SetToken();
					var response = await Client.PostAsync(GetUrlApi("chat"), GetContent(newMessage)).ConfigureAwait(false);
					switch (response.StatusCode)
					{
						case System.Net.HttpStatusCode.OK:
							return true;
						case System.Net.HttpStatusCode.InternalServerError:
						// For 500 or 403, the response body becomes the error text with double
						// quotes replaced by spaces; other non-OK statuses return false without
						// setting an error.
						case System.Net.HttpStatusCode.Forbidden:
							Settings.HasErrorService = true;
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
				// An exception returns false without setting the error flags.
				return false;
			}
		}

		/// <summary>
		/// Uploads the stream to blob storage first, then posts a chat message whose document
		/// carries the name, MIME type and extension, and returns the upload URL on success; if the
		/// post fails, the upload has already happened.
		/// </summary>
		public async Task<string> SendDocument(System.IO.Stream stream, string name, string extension, string mime, int idTask, System.DateTime dateTime)
		{
			try
			{
				if (!RequestCurrentNetworkState())
				{
					// This throw is inside the try, so the catch below rewraps it, like every
					// other failure, in a new ChatServicesException built from
					// AppResources.uploadFail and the caught exception.
					throw new ChatServicesException(AppResources.offlineMode);
				}

				var uploadStorage = new AzureBlobStorageServices();
				var url = await uploadStorage.UploadImage(stream, name).ConfigureAwait(false);

				// File.Data is set to the file name, which GetMessagesByTask later exposes as
				// FileName.
				var messageWithImage = new ChatMessage()
				{
					Document = new Document { Name = name, File = new File { MimeType = mime, Extension = extension, Data = name } },
					Task = new TaskModel { Id = idTask },
					User = new User { Id = Settings.IdUser },
					Code = System.Guid.NewGuid().ToString(),
					CreationDate = dateTime
				};

				SetToken();
				var response = await Client.PostAsync(GetUrlApi("chat"), GetContent(messageWithImage)).ConfigureAwait(false);
				ChechSession(response.StatusCode);
				if (response.IsSuccessStatusCode)
				{
					return url;
				}

				throw new ChatServicesException(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
			}
			catch (System.Exception ex)
			{
				throw new ChatServicesException(AppResources.uploadFail, ex);
			}
		}

		/// <summary>
		/// Asks the server to mark every message in the task's chat as read, posting no body.
		/// </summary>
		public async Task<bool> MarkAllChatsAsRead(int idTask)
		{
			try
			{
				if (RequestCurrentNetworkState())
				{
					SetToken();
					var response = await Client.PostAsync(GetUrlApi("chat/" + idTask + "/readall"), null).ConfigureAwait(false);
					ChechSession(response.StatusCode);

					switch (response.StatusCode)
					{
						case System.Net.HttpStatusCode.OK:
							return true;
						case System.Net.HttpStatusCode.InternalServerError:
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
				// Any exception, whatever its cause, is reported with the timeOut text.
				Settings.HasErrorService = true;
				Settings.MessageErrorservice = AppResources.timeOut;
				return false;
			}
		}


		/// <summary>
		/// Same flow as MarkAllChatsAsRead, against the readlast endpoint.
		/// </summary>
		public async Task<bool> MarkLastMessageAsRead(int idTask)
		{
			try
			{
				if (RequestCurrentNetworkState())
				{
					SetToken();
					var response = await Client.PostAsync(GetUrlApi("chat/" + idTask + "/readlast"), null).ConfigureAwait(false);
					ChechSession(response.StatusCode);

					switch (response.StatusCode)
					{
						case System.Net.HttpStatusCode.OK:
							return true;
						case System.Net.HttpStatusCode.InternalServerError:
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

		/// <summary>
		/// Same flow again, addressed by a single message's Code rather than by task.
		/// </summary>
		public async Task<bool> MarkMessageAsRead(string messageCode)
		{
			try
			{
				if (RequestCurrentNetworkState())
				{
					SetToken();
					var response = await Client.PostAsync(GetUrlApi("chat/message/" + messageCode + "/read"), null).ConfigureAwait(false);
					ChechSession(response.StatusCode);

					switch (response.StatusCode)
					{
						case System.Net.HttpStatusCode.OK:
							return true;
						case System.Net.HttpStatusCode.InternalServerError:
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
	}
}
