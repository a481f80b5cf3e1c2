/*
 * Shows one news item as the page's binding context and shares its content as plain text: HTML
 * tags and "&nbsp;" are removed, blank lines dropped, then entities decoded.
 */
using System;
using System.Text.RegularExpressions;
using GalvaFen.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsDetailsPage : ContentPage
    {
        public NewsDetailsPage(NewsModel newsModel)
        {
            BindingContext = newsModel;
            InitializeComponent();
        }

        void ShareImageButtonClickedEvent(object sender, EventArgs e)
        {
            var news = BindingContext as NewsModel;
            // The lazy pattern matches each tag on its own, so "<b>Hi</b> there" becomes "Hi
            // there" rather than losing the text between tags.
            var cleanedContent = Regex.Replace(news.Content.Replace("&nbsp;", string.Empty), "<.*?>", string.Empty);
            var lines = cleanedContent.Split(new[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Share.RequestAsync(System.Web.HttpUtility.HtmlDecode(string.Join("\n", lines)), news.Title);
        }
    }
}
