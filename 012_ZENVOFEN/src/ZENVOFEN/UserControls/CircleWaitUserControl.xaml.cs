/*
 * A spinner control that turns a rotation transform 30 degrees every 100 ms while it is loaded.
 * CircleBarColor is a brush dependency property for the bars. The System.Timers.Timer fires on a
 * worker thread, so each tick hands the angle change to the UI thread through the canvas
 * Dispatcher. Loaded starts the timer and Unloaded stops and disposes it.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ZENVOFEN.UserControls
{
    /// <summary>
    /// Interaction logic for CircleWaitUserControl.xaml
    /// </summary>
    public partial class CircleWaitUserControl : UserControl
    {
        public static readonly DependencyProperty CircleBarColorProperty;

        public Brush CircleBarColor
        {
            get
            {
                return (Brush)GetValue(CircleBarColorProperty);
            }
            set
            {
                SetValue(CircleBarColorProperty, value);
            }
        }

        public CircleWaitUserControl()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;

            // With the control as its own DataContext, source-less bindings in its XAML resolve
            // against this control, for example against CircleBarColor.
            this.DataContext = this;
        }

        static CircleWaitUserControl()
        {
            var initialBackgroundColorValue = new SolidColorBrush();

            // The default is an empty SolidColorBrush. AffectsMeasure asks for a new measure pass
            // whenever the brush changes.
            var metadata = new FrameworkPropertyMetadata(initialBackgroundColorValue,
            FrameworkPropertyMetadataOptions.AffectsMeasure);

            CircleBarColorProperty = DependencyProperty.Register("CircleBarColor", typeof(Brush),
            typeof(CircleWaitUserControl), metadata);
        }

        /// <summary>
        /// The timer is created and started on Loaded and ticks every 100 ms. Each Loaded event
        /// first stops the timer of the one before, as Unloaded does.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            OnUnloaded(sender, e);
            timer = new System.Timers.Timer(100);
            timer.Elapsed += OnTimerElapsed;
            timer.Start();
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Elapsed -= OnTimerElapsed;
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Used only to cast the anonymous method so that Dispatcher.Invoke accepts it.
        /// </summary>
        delegate void VoidDelegete();
        void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Invoke blocks the timer thread until the UI thread has run the delegate.
            mainCanvas.Dispatcher.Invoke((VoidDelegete)delegate
            {
                rotTransform.Angle += 30;

                // The angle runs 30, 60, … 330, 360 and is reset to 0 at 360, so after each tick
                // it lies between 0 and 330. Steps of 30 are exact in a double, which lets the
                // equality test hit.
                if (rotTransform.Angle == 360)
                {
                    rotTransform.Angle = 0;
                }
            }, null);
        }

        private System.Timers.Timer timer;
    }
}
