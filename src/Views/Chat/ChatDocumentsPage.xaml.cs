/*
 * Builds a tabbed page from its XAML, clears the back button title, and can open on the second
 * child tab instead of the first.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatDocumentsPage : TabbedPage
    {
        public ChatDocumentsPage(bool viewPdfs)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            // If boolean viewPdfs is true, then display Pdfs Tab by default
            if (viewPdfs)
            {
                // A new enumerator starts before the first tab, so two MoveNext calls land on the
                // second child.
                IEnumerator<Page> e = Children.GetEnumerator();
                e.MoveNext();
                e.MoveNext();
                CurrentPage = e.Current;
            }
        }
    }
}
