/*
 * Fills a notice from a JObject in DataContext, slides it in from the right edge of the work area,
 * then slides it out and closes it. Every slide-out animates Left, and its Completed handler
 * closes the window. Disappear waits on a background thread, then runs the slide-out on the UI
 * thread unless viewMode is set. Mouse enter sets viewMode to hold the window open; mouse leave
 * clears it and starts a shorter wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;

namespace Brasazo.Main.View
{
    public partial class NotificationWindow : Window
    {
        /// <summary>
        /// Written on the UI thread and read by each Disappear task after its sleep, so a task that
        /// wakes while the mouse is over the window returns without closing it.
        /// </summary>
        private bool viewMode;
        /// <summary>
        /// Counts the Disappear calls; a wait that wakes after a newer call, or after the close
        /// button, leaves the window to that one.
        /// </summary>
        private int disappearCount;

        //初始化
        public NotificationWindow()
        {
            InitializeComponent();
        }
        //右上角的距离
        public double TopFrom { get; set; }
        //关闭
        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            disappearCount++;
            //查看模式立即关闭
            if (viewMode)
            {
                Close();
                return;
            }
            //右边起始点
            var right = SystemParameters.WorkArea.Right;
            //动画控制
            var d = new DoubleAnimation();
            d.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            d.Completed += (s, a) => Close();
            d.From=right-ActualWidth;
            d.To = right;
            //执行动画
            BeginAnimation(LeftProperty, d);
        }
        //加载
        private void NotificationWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            //初始化内容
            var jo = DataContext as JObject;
            if (jo != null)
            {
                tbContent.Text = (string) jo["Content"];
                tbContent.ToolTip = (string) jo["Content"];
                tbTitle.Text = (string) jo["Title"];
                tbTitle.ToolTip = (string)jo["Title"];
                // Type 0, 1 and 2 pick the info, check and error icons; any other number leaves
                // the icon unset.
                switch ((int)jo["Type"])
                {
                    case 0:
                        ButtonIcon.Icon = new BitmapImage(new Uri("/Themes/Resources/info26.png",
                            UriKind.Relative));
                        break;
                    case 1:
                        ButtonIcon.Icon = new BitmapImage(new Uri("/Themes/Resources/check26.png",
                            UriKind.Relative));
                        break;
                    case 2:
                        ButtonIcon.Icon = new BitmapImage(new Uri("/Themes/Resources/error26.png",
                            UriKind.Relative));
                        break;
                }
            }
            //弹框声音
            System.Media.SystemSounds.Asterisk.Play();
            //右边起始点
            var right = SystemParameters.WorkArea.Right;
            //起始点
            Top = TopFrom - ActualHeight;
            //动画控制
            var d = new DoubleAnimation();
            // Top was set to TopFrom minus ActualHeight, so TopFrom marks the window's bottom
            // edge. A 300-wide window on a 1920 work area slides from Left 1920 to 1620.
            d.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            d.From = right;
            d.To = right - ActualWidth;
            //执行动画
            BeginAnimation(LeftProperty, d);

            //5秒后消失
            Disappear(5, right);
        }
        //控制消失
        private void Disappear(int seconds, double right)
        {
            int count = ++disappearCount;
            Task.Factory.StartNew(() =>
                {
                    // Each call waits on its own; only the latest acts, so after a hover the first
                    // 5-second wait gives way to the 2-second one.
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    //鼠标进入时，先不自动关闭
                    if (viewMode || count != disappearCount)
                    {
                        return;
                    }
                    // BeginAnimation must run on the window's thread, so the slide-out goes
                    // through Dispatcher.Invoke.
                    Dispatcher.Invoke(() =>
                    {
                        var d = new DoubleAnimation();
                        d.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                        d.Completed += (s, a) => Close();
                        d.From = right - ActualWidth;
                        d.To = right;
                        BeginAnimation(LeftProperty, d);
                    });
                }
            );

        }
        //标题点击
        private void HyperlinkTitle_OnClick(object sender, RoutedEventArgs e)
        {
        }
        //移动窗口
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed, and the exception is
                // dropped.
                DragMove();
            }
            catch
            {
                // ignored
            }
        }
        //鼠标移入
        private void NotificationWindow_OnMouseEnter(object sender, MouseEventArgs e)
        {
            viewMode = true;
        }
        //鼠标移出
        private void NotificationWindow_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Passing Left+Width as right starts the slide-out at the current Left. For example,
            // Left 1620 with Width 300 slides from 1620 to 1920 when Width equals ActualWidth.
            viewMode = false;
            //2秒后消失
            Disappear(2, Left+Width);
        }
    }
}
