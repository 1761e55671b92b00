/*
 * Provides a browser-scriptable backup button that POSTs a time-range request to the hosting
 * server's CGI endpoint and saves the reply to a file the user chooses. The page script drives it
 * through the scriptable members: SetDBIndex and GetTime build the XML body kept in _timedata, and
 * DisableButton and EnableButton switch between the three button images. On mouse-up the control
 * calls the page's GetSelectedTime, and Backup then opens a save dialog and starts an asynchronous
 * POST. BeginRequestStreamCallback sends _timedata, and BeginResponseCallback checks the reply,
 * reorders its bytes and writes the file on the UI thread. _megamode decides the file type, the
 * size checks and the byte layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Net;
using System.IO;
using System.Text;

namespace SDBackup
{
    [System.Windows.Browser.ScriptableType]
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// True from the moment the user confirms the save dialog until the reply has been handled.
        /// While it is set, EnableButton does nothing.
        /// </summary>
        private bool _issaving = false;
        /// <summary>
        /// Chooses between two formats. When set: AVI file, a 2048-byte minimum reply, DBIndex in
        /// the request, and a wait window. When clear: STX file and a 232-byte trailer check.
        /// </summary>
        private bool _megamode = false;
        private string _sendrequest;
        private SaveFileDialog _saveFileDialog;
        /// <summary>
        /// XML request body built by GetTime. It is read only later, when the request stream is
        /// ready.
        /// </summary>
        private string _timedata;
        private string _ipaddr;
        private string _host;
        private string _port;

        private string _SDWaitUUID = "11";
        private string _SDBackupUUID = "12";

        /// <summary>
        /// Database index that GetTime adds to the body in megamode.
        /// </summary>
        private int _dbIndex = 0;
        public MainPage()
        {
            InitializeComponent();
            // Handling the right-button press suppresses the default Silverlight context menu over
            // the control.
            this.MouseRightButtonDown +=
                (sender, e) => e.Handled = true;
            // Lets page script call the [ScriptableMember] methods through the name
            // SDBackupControl.
            HtmlPage.RegisterScriptableObject("SDBackupControl", this);


            // The host and port come from the page's own address, so the request goes back to the
            // server that served the page.
            _ipaddr = HtmlPage.Document.DocumentUri.Host;
            _port = HtmlPage.Document.DocumentUri.Port.ToString();

            // On Windows XP (version 5.1.2600) only, %254 is inserted before the closing bracket
            // of an IPv6 literal host. Hosts without ']' are left unchanged.
            if (Environment.OSVersion.Platform.ToString().Equals("Win32NT"))
            {
                //WindowsXP
                if (Environment.OSVersion.Version.ToString().Contains("5.1.2600"))
                {
                    //ipv6に対応させる
                    _ipaddr = _ipaddr.Replace("]", "%254]");
                }
            }

            // Both the https and the http address keep the page's own port.
            if (HtmlPage.Document.DocumentUri.AbsoluteUri.StartsWith("https"))
            {
                _host = "https://" + _ipaddr + ":" + _port;
            }
            else
            {
                _host = "http://" + _ipaddr + ":" + _port;
            }

            // Only the exact value "true" turns megamode on. Any other value, or no parameter at
            // all, leaves it off.
            if (Application.Current.Host.InitParams.ContainsKey("isMEGAMODE"))
            {
                if (Application.Current.Host.InitParams["isMEGAMODE"].Equals("true"))
                {
                    //MEGAMODE
                    _megamode = true;
                }
                else
                {
                    //NOT MEGAMODE
                    _megamode = false;
                }
            }
            else
            {
                //NOT MEGAMODE
                _megamode = false;
            }

            // Init parameters replace the default UUID values. In this class they are only written
            // to debug output.
            if (Application.Current.Host.InitParams.ContainsKey("sdBackupUUID"))
            {
                _SDBackupUUID = Application.Current.Host.InitParams["sdBackupUUID"];
                System.Diagnostics.Debug.WriteLine("SDBACKUPCONTROL::: " + _SDBackupUUID);
            }

            if (Application.Current.Host.InitParams.ContainsKey("sdWaitUUID"))
            {
                _SDWaitUUID = Application.Current.Host.InitParams["sdWaitUUID"];
                System.Diagnostics.Debug.WriteLine("SDBACKUPCONTROL::: " + _SDWaitUUID);
            }

            
        }

        /// <summary>
        /// Shows the dim image and hides the clickable ones, so the button cannot be pressed.
        /// </summary>
        [ScriptableMember]
        public void DisableButton()
        {
            SDBackupDim.Visibility = Visibility.Visible;
            SDBackupClick.Visibility = Visibility.Collapsed;
            SDBackupNormal.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Does nothing while a save is in progress, so page script cannot re-enable the button
        /// during a transfer.
        /// </summary>
        [ScriptableMember]
        public void EnableButton()
        {
            if (!_issaving)
            {
                SDBackupDim.Visibility = Visibility.Collapsed;
                SDBackupClick.Visibility = Visibility.Visible;
                SDBackupNormal.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds the request body from the start and end times without padding the numbers. For
        /// example, month 3 becomes &lt;Month&gt;3&lt;/Month&gt;.
        /// </summary>
        [ScriptableMember]
        public void GetTime(int fromyear, int frommonth, int fromday, int fromhour, int frommin, int fromsec,
            int toyear, int tomonth, int today, int tohour, int tomin, int tosec)
        {
            StringBuilder startmsg = new StringBuilder();
            startmsg.Append("<GetBackup>");
            startmsg.Append("<StartTime>");
            startmsg.Append("<Year>" + fromyear + "</Year>");
            startmsg.Append("<Month>" + frommonth + "</Month>");
            startmsg.Append("<Day>" + fromday + "</Day>");
            startmsg.Append("<Hour>" + fromhour + "</Hour>");
            startmsg.Append("<Min>" + frommin + "</Min>");
            startmsg.Append("<Sec>" + fromsec + "</Sec>");
            startmsg.Append("</StartTime>");
            startmsg.Append("<EndTime>");
            startmsg.Append("<Year>" + toyear + "</Year>");
            startmsg.Append("<Month>" + tomonth + "</Month>");
            startmsg.Append("<Day>" + today + "</Day>");
            startmsg.Append("<Hour>" + tohour + "</Hour>");
            startmsg.Append("<Min>" + tomin + "</Min>");
            startmsg.Append("<Sec>" + tosec + "</Sec>");
            startmsg.Append("</EndTime>");

            // Uses the current _dbIndex, so SetDBIndex has to be called before GetTime to change
            // the value that gets sent.
            if (_megamode)
            {
                startmsg.Append("<DBIndex>" + _dbIndex + "</DBIndex>");
            }

            startmsg.Append("</GetBackup>");

            // Only stored here. The body is sent when BeginRequestStreamCallback runs, and
            // whatever value is in _timedata at that moment is used.
            _timedata = startmsg.ToString();

            System.Diagnostics.Debug.WriteLine(_timedata);

        }

        [ScriptableMember]
        public void SetDBIndex(int index)
        {
            _dbIndex = index;
        }

        #region..Common Functions|共通処理
        /// <summary>
        /// Backup Data|データーの取得
        /// </summary>
        private void Backup()
        {
            
                // A new dialog is created for each backup and kept in a field, because the
                // response callback opens its file later.
                _saveFileDialog = new SaveFileDialog();

                if (_megamode)
                {
                    _saveFileDialog.Filter = SDBackup.Resources.Strings.AVI_FILE + "(*.avi)|*.avi";
                    _saveFileDialog.DefaultExt = "avi";
                }
                else
                {
                    _saveFileDialog.Filter = SDBackup.Resources.Strings.STX_FILE + "(*.stx)|*.stx";
                    _saveFileDialog.DefaultExt = "stx";
                }

                // ShowDialog returns bool?, so it is compared with true. If the user cancels,
                // nothing changes and the button stays enabled.
                if (_saveFileDialog.ShowDialog() == true)
                {
                    SDBackupNormal.Visibility = Visibility.Collapsed;
                    SDBackupClick.Visibility = Visibility.Collapsed;
                    SDBackupDim.Visibility = Visibility.Visible;

                    _issaving = true;

                    if (_megamode)
                    {
                        System.Diagnostics.Debug.WriteLine("OpenSDWindow!!!");
                        HtmlPage.Window.Invoke("OpenSDWaitWindow");
                    }
         
                    // The request goes to /cgi-bin/stw.cgi on the same scheme, host and port as
                    // the page.
                    HttpWebRequest hwr = (HttpWebRequest)HttpWebRequest.Create(new Uri(_host + "/cgi-bin/stw.cgi"));

                    hwr.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                    hwr.Method = "POST";
                    // Buffering makes the whole response available before the callback runs, which
                    // lets the callback size its array from stream.Length.
                    hwr.AllowReadStreamBuffering = true;
                    hwr.BeginGetRequestStream(
                        new AsyncCallback(BeginRequestStreamCallback), hwr);

                }
        
        
        }
        /// <summary>
        /// For post setting|post設定
        /// </summary>
        /// <param name="asyncResult"></param>
        private void BeginRequestStreamCallback(IAsyncResult asyncResult)
        {
            // The request object arrives as the AsyncState passed to BeginGetRequestStream.
            HttpWebRequest hwr = (HttpWebRequest)asyncResult.AsyncState;
            Stream postDataStream = hwr.EndGetRequestStream(asyncResult);

            _sendrequest = _timedata;

            // Encoded as UTF-8 to match the charset declared in ContentType.
            Byte[] bytePostData = new UTF8Encoding().GetBytes(_sendrequest);
            
            postDataStream.Write(bytePostData, 0, bytePostData.Length);

            // The request stream is closed before BeginGetResponse so the body is complete when
            // the response is requested.
            postDataStream.Close();

            hwr.BeginGetResponse(
                new AsyncCallback(BeginResponseCallback), hwr);
        }
        /// <summary>
        /// Data acquisition|データの取得
        /// </summary>
        /// <param name="asyncResult"></param>
        private void BeginResponseCallback(IAsyncResult asyncResult)
        {
            HttpWebRequest hwr;
            WebResponse response = null;
            Stream stream = null;
            byte[] recvByte;
     
            hwr = (HttpWebRequest)asyncResult.AsyncState;

            try
            {
                response = hwr.EndGetResponse(asyncResult);

                stream = response.GetResponseStream();
                recvByte = new byte[stream.Length];
                stream.Read(recvByte, 0, (int)stream.Length);
            }
            catch
            {
                // An error status or a failed connection is refused below as an empty reply.
                recvByte = new byte[0];
            }

            //get data|データ取得
            //receive data|受信したデータ

            if (!_megamode)
            {
                if (recvByte.Length < 232)
                {
                    // This callback runs off the UI thread, so the alert and the visibility
                    // changes are posted through the Dispatcher.
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        _issaving = false;
                        HtmlPage.Window.Alert(SDBackup.Resources.Strings.MESSAGEBOX_SAVEFAIL);
                        SDBackupNormal.Opacity = 1;
                        SDBackupClick.Opacity = 0;
                        SDBackupNormal.Visibility = Visibility.Visible;
                        SDBackupClick.Visibility = Visibility.Visible;
                        SDBackupDim.Visibility = Visibility.Collapsed;
                    });
                    // The null-conditional closes are needed because stream and response stay null
                    // when EndGetResponse or GetResponseStream threw.
                    stream?.Close();
                    response?.Close();
                    return;
                }
                else
                {
                    //SCD等データを除去する。
                    for (int i = 0; i < 232; i++)
                    {
                        // Copies the last 232 bytes to the front. For a 1000-byte reply, bytes
                        // 768..999 move to 0..231. Because each source index is at or after its
                        // destination, the forward copy never reads a byte it has already
                        // overwritten.
                        recvByte[i] = recvByte[recvByte.Length - 232 + i];
                    }

                    //先頭4ByteがSTWXでないと受け付けない
                    if (recvByte[0] != 0x53 || recvByte[1] != 0x54 || recvByte[2] != 0x57 || recvByte[3] != 0x58)
                    {
                        // The copied trailer must start with the four marker bytes. Otherwise the
                        // save is reported as failed.
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            _issaving = false;
                            HtmlPage.Window.Alert(SDBackup.Resources.Strings.MESSAGEBOX_SAVEFAIL);
                            SDBackupNormal.Opacity = 1;
                            SDBackupClick.Opacity = 0;
                            SDBackupNormal.Visibility = Visibility.Visible;
                            SDBackupClick.Visibility = Visibility.Visible;
                            SDBackupDim.Visibility = Visibility.Collapsed;
                        });
                        // Passing the length check means the try block succeeded, so stream and
                        // response are not null here.
                        stream.Close();
                        response.Close();
                        return;
                    }

                    int resb = recvByte[228] + (recvByte[229] << 8) + (recvByte[230] << 16) + (recvByte[231] << 24);

                    recvByte[228] = Convert.ToByte(resb & 0xff);
                    recvByte[229] = Convert.ToByte((resb >> 8) & 0xff);
                    recvByte[230] = Convert.ToByte((resb >> 16) & 0xff);
                    recvByte[231] = Convert.ToByte((resb >> 24) & 0xff);
            
                }
            }
            else
            {
                // In megamode the reply must be at least 2048 bytes, and the wait window opened in
                // Backup is closed on failure.
                if (recvByte.Length < 2048)
                {
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        _issaving = false;
                        HtmlPage.Window.Alert(SDBackup.Resources.Strings.MESSAGEBOX_SAVEFAIL);
                        HtmlPage.Window.Invoke("CloseSDWaitWindow");
                        SDBackupNormal.Opacity = 1;
                        SDBackupClick.Opacity = 0;
                        SDBackupNormal.Visibility = Visibility.Visible;
                        SDBackupClick.Visibility = Visibility.Visible;
                        SDBackupDim.Visibility = Visibility.Collapsed;
                    });
                    stream?.Close();
                    response?.Close();
                    return;
                }
            }

            // The file is written on the UI thread, where the dialog's selected file is opened.
            this.Dispatcher.BeginInvoke(() =>
            {
     
                    try
                    {
                        //Create an empty file with the name entered by the user | ユーザが入力したファイル名で空ファイルを作成する。
                        Stream file = _saveFileDialog.OpenFile();

                        if (!_megamode)
                        {
                            // Writes Length-232 bytes. For a 1000-byte reply, the file holds the
                            // 232-byte trailer followed by original bytes 232..767. A reply of
                            // exactly 232 bytes gives an empty file.
                            file.Write(recvByte, 0, recvByte.Length - 232);
                        }
                        else
                        {
                            // Moves the last 2048 bytes to the front. For a 5000-byte reply, bytes
                            // 2952..4999 are written first, then bytes 0..2951.
                            file.Write(recvByte, recvByte.Length - 2048, 2048);
                            file.Write(recvByte, 0, recvByte.Length - 2048);
                        }

                        file.Flush();
                        file.Close();
                        //End the process | 処理終了
                        stream.Close();
                        response.Close();

                        _issaving = false;

                        HtmlPage.Window.Alert(SDBackup.Resources.Strings.MESSAGEBOX_SAVEOK);

                        if (_megamode)
                        {
                            HtmlPage.Window.Invoke("CloseSDWaitWindow");
                        }

                    }
                    catch
                    {
                        //Close the stream | ストリームを閉じる
                        stream.Close();
                        //Close the response | 返答を閉じる
                        response.Close();
                        // Any failure while opening or writing the file clears the saving flag,
                        // reports failure and closes the megamode wait window.
                        _issaving = false;
                        HtmlPage.Window.Alert(SDBackup.Resources.Strings.MESSAGEBOX_SAVEFAIL);
                        if (_megamode)
                        {
                            HtmlPage.Window.Invoke("CloseSDWaitWindow");
                        }
                    }

                    // Runs after both success and failure, restoring the normal button and hiding
                    // the dim image.
                    SDBackupNormal.Opacity = 1;
                    SDBackupClick.Opacity = 0;
                    SDBackupNormal.Visibility = Visibility.Visible;
                    SDBackupClick.Visibility = Visibility.Visible;
                    SDBackupDim.Visibility = Visibility.Collapsed;
            

            });
        }
        #endregion





        #region..Event|イベント
        /// <summary>
        /// Swaps opacities to show the pressed image while the button is held.
        /// </summary>
        private void SDBackupNormal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SDBackupNormal.Opacity = 0;
            SDBackupClick.Opacity = 1;
        }

        /// <summary>
        /// Restores the normal look, asks the page for the selected time, then starts the backup.
        /// The time is asked for first because Backup's request sends whatever _timedata holds when
        /// the stream is ready.
        /// </summary>
        private void SDBackupNormal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SDBackupNormal.Opacity = 1;
            SDBackupClick.Opacity = 0;
            HtmlPage.Window.Invoke("GetSelectedTime");
            this.Backup();
        }
        #endregion

    }
}
