using System;
using System.Globalization;

namespace zenvevan.Models
{
    /// <summary>
    /// One line of a task chat as the chat list shows it. A line with ViewDate set is the day
    /// header put before the first message of each day.
    /// </summary>
    public class Message
    {
        public int Id { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Full name of the author.
        /// </summary>
        public string User { get; set; }
        public string Text { get; set; }
        public bool ViewDate { get; set; }
        /// <summary>
        /// Picture of the author.
        /// </summary>
        public string Image { get; set; }
        public DateTime DateMessage { get; set; }
        public bool IsMine { get; set; }
        public bool HasImage { get; set; }
        public bool HasDocument { get; set; }
        public string FileName { get; set; }
        public string UrlFile { get; set; }
        /// <summary>
        /// True while the attached file is still uploading.
        /// </summary>
        public bool UploadFile { get; set; }

        /// <summary>
        /// Day of the message; messages with the same Date share one day header.
        /// </summary>
        public string Date => DateMessage.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        public string Hour => DateMessage.ToString("HH:mm", CultureInfo.InvariantCulture);

        public bool HasAttachment => HasImage || HasDocument;
    }
}
