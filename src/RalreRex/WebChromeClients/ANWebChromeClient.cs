/*
 * Drives an optional progress bar from page load progress. The bar is shown with the current value
 * below 100 and hidden at 100.
 */
using Android.Webkit;
using Android.Widget;

namespace RalreRex.WebChromeClients
{
    internal class ANWebChromeClient : WebChromeClient
    {
        private ProgressBar _progressBar;
        public ANWebChromeClient()
        {
        }

        public void SetUpProgressBar(ProgressBar progressbar)
        {
            _progressBar = progressbar;
        }

        public override void OnProgressChanged(WebView view, int newProgress)
        {
            // The constructor sets no bar, so progress updates are ignored until SetUpProgressBar
            // runs.
            if (_progressBar == null)
                return;
            if (newProgress < 100)
            {
                _progressBar.Visibility = Android.Views.ViewStates.Visible;
                _progressBar.Progress = newProgress;
            }
            else
            {
                _progressBar.Visibility = Android.Views.ViewStates.Gone;
            }
        }
    }
}
