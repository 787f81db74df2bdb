/*
 * Shows a live webcam preview in a window and lets the user freeze one frame and save it to a file
 * path. The camera's NewFrame handler pushes each frame into a blocking queue. A background thread
 * takes frames from that queue one at a time, sets each as the preview image on the UI dispatcher,
 * and then disposes it. Capture copies the current preview into the captured image, and Save
 * writes that image to the path given to the constructor and closes the window. Closing the window
 * stops the camera and aborts the preview thread.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Drawing;
using System.Threading;
using System.Windows.Media.Imaging;
using Prinetix.GelMan.ViewModels;
using System.ComponentModel;
using InteropServices = System.Runtime.InteropServices;
using Prinetix.CameraLib;
using System.Drawing.Imaging;
using Image = System.Drawing.Image;

namespace GelMan
{
    /// <summary>
    /// Interaction logic for CaptureAvatar.xaml
    /// </summary>
    public partial class CaptureAvatar : Window
    {
        /// <summary>
        /// Hands frames from the camera handler to the preview thread; Take blocks until a frame is
        /// queued.
        /// </summary>
        BlockingCollection<Bitmap> pictures = new BlockingCollection<Bitmap>();
        private static Bitmap _latestFrame;
        private string _imagepath;
        private Thread _imgThread;
        private Webcam _webcam;

        public CaptureAvatar()
        {
            InitializeComponent();
            InitializeWebCam();
        }

        /// <summary>
        /// Runs on the background thread for as long as the window is open. Invoke is synchronous,
        /// so each bitmap has been converted into an image source before Dispose releases it.
        /// </summary>
        private void UpdateScreen()
        {
            while (true)
            {
                Bitmap pic = pictures.Take();
                
                imgVideo.Dispatcher.Invoke(new Action(() =>
                {
                    imgVideo.Source = Helper.LoadBitmap(pic);
                }));                
                pic.Dispose();
            };
        }
        

        private void InitializeWebCam()
        {
            // The camera's frames are queued for the preview thread, which shows them in turn.
            _webcam = new Webcam();
            _webcam.NewFrame += frame => pictures.Add(frame);
            _webcam.Start();
            // IsBackground lets the process exit even though this thread's loop never ends.
            _imgThread = new Thread(UpdateScreen) { IsBackground = true };
            _imgThread.Start();
        }

        /// <summary>
        /// Constructor for saving a capture. Save stays disabled until a frame has been captured.
        /// </summary>
        public CaptureAvatar(string _imagepath)
        {
            InitializeComponent();
            InitializeWebCam();
            this._imagepath = _imagepath;
            bntSaveImage.IsEnabled = false;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _webcam.Stop();
            if (_imgThread != null)
            {
                _imgThread.Abort();
            }
        }

        private void bntCapture_Click(object sender, RoutedEventArgs e)
        {            
            // Takes whatever frame the preview is showing at the moment of the click.
            imgCapture.Source = imgVideo.Source;
            bntSaveImage.IsEnabled = true;
            
        }

        private void bntSaveImage_Click(object sender, RoutedEventArgs e)
        {
            // With the path constructor, Save is enabled only after a capture, so a source is set
            // here. The image is written to the path given to that constructor.
            Helper.SaveCapturedImage((BitmapSource)imgCapture.Source, this._imagepath);
            this.Close();
        }

        public string ImagePath
        {
            get { return _imagepath; }
        }

        private void bntOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
