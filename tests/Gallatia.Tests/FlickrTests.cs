/*
 * UI tests that drive the open dialog's Flickr page through the helpers of AppTests: Start, Click,
 * Find and Wait, with Wait letting pending work finish before each check. OpenDialog must run
 * first in each dialog test, because it builds the window and stores a new dialog that the
 * searches then act on. The last test skips the dialog and drives WebClientQueue directly, with a
 * handler on its static Completed event.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gallatia.Imaging.Silverlight.FilterUIs;
using Xunit;
using static Gallatia.Tests.AppTests;

namespace Gallatia.Tests
{
    // Open from Flickr, through OpenDialog as MainPage shows it, against the local replacement of Flickr.
    public class FlickrTests
    {
        // A window low enough for one row of four thumbnails, so that paging shows; a new dialog, as at the program's start.
        private static void OpenDialog()
        {
            // The height of 200 keeps the panel to one row, so a search returning five photos
            // needs two pages.
            Start(200);
            // A new OpenDialog is stored, so no search text or results carry over from an earlier
            // test.
            DialogStore.Store(new Dialogs.OpenDialog());
            Click("btnOpenFromFlickr");
            Wait();
        }

        private static void Search(string text)
        {
            PluginHost.TypeText(Find<TextBox>("textSearch"), text);
            Click("btnSearch");
            Wait();
        }

        private static string Text(string name)
        {
            return Find<TextBlock>(name).Text;
        }

        [Fact]
        public void ASearchListsPhotosPagesNarrowsByLicenceAndOpensOneAtTheChosenSize()
        {
            OpenDialog();
            Search("nature");
            // Five matches with four per page give the first page as 1 to 4.
            Assert.Equal("1 - 4 of 5", Text("textFromTo"));
            Assert.Equal(4, Find<Panel>("panelImages").Children.Count);
            Assert.Equal("Sunset over the Sea", Text("textInfo"));
            Click("btnNext");
            Wait();
            // The second page holds only the fifth photo, so the panel has a single child.
            Assert.Equal("5 - 5 of 5", Text("textFromTo"));
            Assert.Single(Find<Panel>("panelImages").Children);

            Click("btnHeader");
            Click("Attribution-NonCommercial License");
            Click("Attribution-NonCommercial-ShareAlike License");
            Wait();
            // Picking the two NonCommercial licences cuts the five matches to three and starts
            // again from the first page.
            Assert.Equal("1 - 3 of 3", Text("textFromTo"));
            Assert.Equal("Large (1024x640)", Find<RadioButton>("btnLarge").Content);
            Click("btnLarge");
            Click("btnOpen");
            Wait();
            Assert.Equal(1024, Picture.PixelWidth);
            Assert.Equal(640, Picture.PixelHeight);
            // After the photo opens, no fullscreen dialog is left in the panel.
            Assert.Null(Find<Panel>("panelFullscreenDialogs").Children.FirstOrDefault());
        }

        [Fact]
        public void AThumbnailPickedByItsPointShowsAndOpensItsPhoto()
        {
            OpenDialog();
            Search("nature");
            // The second thumbnail of the column, under the point of the panel.
            GallatiaHost.Program.Act("down panelImages 60 180".Split(' '));
            GallatiaHost.Program.Act("up panelImages 60 180".Split(' '));
            Wait();
            Assert.Equal("Evening on the Beach", Text("textInfo"));
            Assert.Equal("by peakbagger", Text("textAuthor"));
            Click("btnLarge");
            Click("btnOpen");
            Wait();
            Assert.Equal(960, Picture.PixelWidth);
        }

        [Fact]
        public void AnEmptySearchTextSearchesNothing()
        {
            OpenDialog();
            PluginHost.TypeText(Find<TextBox>("textSearch"), "");
            // With empty text the search button is disabled, and Enter in the box must not start a
            // search either.
            Assert.False(Find<Button>("btnSearch").IsEnabled);
            PluginHost.PressKey(Find<TextBox>("textSearch"), Key.Enter);
            Wait();
            Assert.True(string.IsNullOrEmpty(Text("textSearching")));
            Assert.Empty(Find<Panel>("panelImages").Children);
        }

        [Fact]
        public void AFailedRequestIsReportedInTheDialog()
        {
            OpenDialog();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // Requests go to a proxy at port 1 on the local machine, so the search request fails.
            WebRequest.DefaultWebProxy = new WebProxy("http://localhost:1");
            try
            {
                Search("lake");
            }
            finally
            {
                // The default proxy is shared by the whole process, so it is restored even if the
                // search throws.
                WebRequest.DefaultWebProxy = proxy;
            }
            Assert.False(string.IsNullOrEmpty(Text("textSearching")));
            // The status shows an error message rather than being empty or still reading
            // "Searching...".
            Assert.NotEqual("Searching...", Text("textSearching"));
            Assert.False(Find<Button>("btnOpen").IsEnabled);
            Assert.Empty(Find<Panel>("panelImages").Children);
        }

        [Fact]
        public void CancellingAFinishedRequestLeavesTheRunningOneAlone()
        {
            Start();
            string sample = System.Windows.Browser.HtmlPage.Document.DocumentUri.GetLeftPart(UriPartial.Authority) + "/gallatia/sample.jpg";
            var initiator = new object();
            WebWorkItem second = null;
            bool? cancelled = null;
            // Only the second item's completion is recorded; cancelled stays null if that item
            // never completes, and then the assertion below fails.
            WebClientQueue.CompletedHandler completed = item => { if (item == second) cancelled = item.Result.Cancelled; };
            WebClientQueue.Completed += completed;
            try
            {
                WebWorkItem first = WebClientQueue.Add(initiator, sample + "?first", WebCommandType.Photos);
                Wait();
                second = WebClientQueue.Add(initiator, sample + "?second", WebCommandType.Photos);
                // The first item has already finished, so cancelling it must not reach the second
                // item, which shares the same initiator.
                WebClientQueue.Cancel(first);
                Wait();
            }
            finally
            {
                // The handler is removed so that it cannot run during later tests.
                WebClientQueue.Completed -= completed;
            }

            Assert.False(cancelled);
        }
    }
}
