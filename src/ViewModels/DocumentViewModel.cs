/*
 * Plain data for one document: an integer Id, a Name, a Url and an IsPdf flag, with nothing
 * computed, validated or notified here.
 */
using zenvevan.Core.ApiServices;
using zenvevan.Core.Extensions;
using zenvevan.Core.Helpers;
using zenvevan.Core.Validations;
using zenvevan.Models;
using zenvevan.Resources;
using zenvevan.ViewModels.Base;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    public class DocumentViewModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public bool IsPdf { get; set; }
    }
}
