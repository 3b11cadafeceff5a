using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;


namespace ScalesView
{
    //класс для запрета перехода по ссылке, при этом вызывается обозреватель по умолчанию
    public class MyBrowse : System.Windows.Forms.WebBrowser
    {
        #region Constructor

        /// <summary>
        /// Every new-window request from this control is diverted to the system browser instead of
        /// opening inside it.
        /// </summary>
        public MyBrowse()
            : base()
        {
            NewWindow += new CancelEventHandler(MyNewWindow);
        }
        #endregion
        #region Methods

        /// <summary>
        /// Вызываетсо при открытии нового окна
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyNewWindow(object sender, CancelEventArgs e)
        {
            // Cancelling first means no popup window opens, even when the link is rejected or the
            // launch fails below.
            e.Cancel = true;

            try
            {
                // The link is read from the status text, which holds the hovered link's address
                // when the new window is requested.
                string strLink = ((MyBrowse)sender).StatusText;

                Uri uri;
                // Only absolute http and https addresses are launched; anything else is silently
                // ignored.
                if (Uri.TryCreate(strLink, UriKind.Absolute, out uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(uri.AbsoluteUri);
                }
            }
            //если результат неудачный, то просто пропускаем его
            catch { }
        }

        #endregion
    }
}
