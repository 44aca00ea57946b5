/*
 * Plain data for a notification: title, message text, a WithResponse flag and a list of Document
 * items, with no logic or change notification.
 */
using System.Collections.Generic;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Extensions;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.ViewModels.Base;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    public class CreateNotificationViewModel
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public bool WithResponse { get; set; }

        public List<Document> Documents { get; set; }
    }
}
