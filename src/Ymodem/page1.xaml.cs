/*
 * Drives one serial port from a WPF page: it opens and closes the port with the chosen settings,
 * sends typed text or hex bytes, sends a fixed 8-byte request once or on a timer, and uploads a
 * .bin file as 1024-byte YMODEM-style blocks on a worker thread. Received chunks go from
 * Com_DataReceived into UpdateMsgDisplay. That method keeps the last 100 chunks as hex and text
 * for the log box and buffers them for two log files, which are flushed by size or by a one-second
 * timer. Exactly 53-byte chunks are also decoded into 24 values, drawn as bars and a line, counted
 * for a rate display and kept for CSV export. The upload detaches the receive handler so it can
 * read replies itself, and reattaches it in finally. queueLock guards the display queues and
 * fileLock guards the log buffers.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
namespace Ymodem
{
    /// <summary>
    /// Page1.xaml 的交互逻辑
    /// </summary>
    public partial class Page1 : Page
    {
        #region global
        /// <summary>
        /// button_SelectFile_Click opens this only to read the file length and closes it straight
        /// away; the upload opens its own local stream from path.
        /// </summary>
        private System.IO.FileStream fileStream;
        private OpenFileDialog openFileDialog;
        BackgroundWorker bwProgressBar = new BackgroundWorker();
        /// <summary>
        /// UpdateMsgDisplay2 appends to these two builders with no limit, and the clear-receive
        /// handler empties them.
        /// </summary>
        StringBuilder hexBuilder = new StringBuilder();
        StringBuilder asciiBuilder = new StringBuilder();
        System.IO.Ports.SerialPort serialPort1;
        /// <summary>
        /// AutoSendTimer_Tick and button_Fetch_Click both write these eight bytes unchanged.
        /// </summary>
        byte[] autoSendData = { 0x01, 0x03, 0x00, 0x00, 0x00, 24, 0x45, 0xC0 };
        /// <summary>
        /// A DispatcherTimer, so each Tick runs on the UI thread.
        /// </summary>
        DispatcherTimer autoSendTimer;
        /// <summary>
        /// Set when the port opens. The disconnect poll looks for this exact name in the system
        /// port list.
        /// </summary>
        private string portName;
        /// <summary>
        /// This is a field, not a local, because the progress-bar lambdas read it when they run;
        /// the lambdas run on other threads while the upload keeps increasing it.
        /// </summary>
        private int packetNumber;
        private string path;
        /// <summary>
        /// Number of 1024-byte blocks in the selected file, used as the denominator of the progress
        /// percentage.
        /// </summary>
        private int sectors;
        /// <summary>
        /// Chooses which queue, hex or text, UpdateMsgDisplay and the hex checkbox handlers show.
        /// </summary>
        private bool isHexDisplay;
        private System.Diagnostics.Stopwatch stopwatch;
        /// <summary>
        /// Counts decoded 53-byte frames since the stopwatch last restarted; updateFrequency holds
        /// the last frames-per-second result.
        /// </summary>
        private int receivedCount;
        private double updateFrequency;
        /// <summary>
        /// Each entry is one received chunk; MaxQueueSize caps both queues at 100 chunks, dropping
        /// the oldest first.
        /// </summary>
        private Queue<string> hexQueue = new Queue<string>();
        private Queue<string> asciiQueue = new Queue<string>();
        private const int MaxQueueSize = 100;
        /// <summary>
        /// Taken by the receive thread when it enqueues and by the UI thread when it reads or
        /// clears the queues.
        /// </summary>
        private object queueLock = new object();
        /// <summary>
        /// A relative path, so the file is created in the process working directory.
        /// </summary>
        private string hexLogPath = "hex_log.txt"; // 十六进制日志文件
        private string asciiLogPath = "ascii_log.txt"; // ASCII日志文件

        // 使用 StringBuilder 缓冲日志内容
        private StringBuilder hexBuffer = new StringBuilder();
        private StringBuilder asciiBuffer = new StringBuilder();
        /// <summary>
        /// Compared with StringBuilder.Length, which counts characters, so a flush starts once
        /// either buffer holds more than 1024 characters.
        /// </summary>
        private int bufferThreshold = 1024; // 缓冲区阈值（1KB）
        /// <summary>
        /// A System.Timers.Timer, whose Elapsed event runs on a thread-pool thread rather than the
        /// UI thread.
        /// </summary>
        private System.Timers.Timer logTimer; // 定时器，用于定期刷新日志
        private object fileLock = new object(); // 文件操作的锁
        /// <summary>
        /// One 24-value array per decoded frame. Entries are only added, on the UI thread, and
        /// button_csv_Click reads them.
        /// </summary>
        private List<int[]> pressureDataList = new List<int[]>();

        private delegate void FlushClient();
        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public Page1()
        {
            InitializeComponent();
            // Fills the named combo boxes, so it has to run after InitializeComponent has created
            // them.
            myComboBox_BaudRate();
            // Created with no settings; button_Port_Click sets name, baud rate, data bits and stop
            // bits before each Open.
            serialPort1 = new System.IO.Ports.SerialPort();
            autoSendTimer = new DispatcherTimer();
            // Default interval; CheckBox_Auto_Send_Checked replaces it with the typed value when
            // auto-send starts.
            autoSendTimer.Interval = TimeSpan.FromMilliseconds(20);
            autoSendTimer.Tick += AutoSendTimer_Tick;
            this.stopwatch = new System.Diagnostics.Stopwatch();
            // Restarted when the port opens, so the first rate window starts at connection time.
            stopwatch.Start();
            // 初始化日志记录定时器
            logTimer = new System.Timers.Timer(1000); // 每1秒记录一次
            // Runs on a pool thread; FlushLogBuffer takes fileLock, so it cannot interleave with
            // the appends in UpdateMsgDisplay.
            logTimer.Elapsed += (sender, e) => FlushLogBuffer(); // 定时刷新缓冲区到全局文件
            logTimer.Start();
            // 窗口关闭时释放串口和定时器（Loaded 可能多次触发，只注册一次）
            this.Loaded += (sender, e) =>
            {
                // The page has no Closing event of its own, so it uses the hosting window's event.
                // Removing before adding leaves one subscription however often Loaded fires.
                Window window = Window.GetWindow(this);
                window.Closing -= MainWindow_Closing;
                window.Closing += MainWindow_Closing;
            };
            //串口断开检测
            Thread t = new Thread(() =>
            {
                // The loop never ends. IsBackground, set below, keeps it from holding the process
                // open at exit.
                while (true)
                {
                    //1.跨线程：解决与线程之外的对象之间的异步问题。
                    //2.保持序列化：解决线程内部问题。让其内部的任务序列化。
                    button_Port.Dispatcher.Invoke(new Action(() =>
                    {

                        // Acts only when the saved port name is missing from the system list and
                        // the button no longer reads 打开串口, which means the port had been opened.
                        // Before the first open portName is null, which matches no port, but the
                        // button text keeps this from firing.
                        if (!isSerialPortConnected() && !"打开串口".Equals(button_Port.Content))
                        {
                            button_Port.Content = "打开串口";
                            // The vanished port is removed from the list so it cannot be picked
                            // again until the next drop-down scan.
                            comboBox_PortNumber.Items.Remove(comboBox_PortNumber.SelectedItem);
                            if (serialPort1.IsOpen)
                            {
                                serialPort1.Close();
                            }
                        }
                    }));
                    // Joining the current thread with a timeout can never complete, so it simply
                    // waits 500 ms between polls.
                    Thread.CurrentThread.Join(500);
                }
            });
            t.IsBackground = true;
            t.Start();

        }
        /// <summary>
        /// 方法功能：目标串口是否已连接
        /// 输入参量：无
        /// 返回结果：如果串口连接了，返回真，反之，返回假。
        /// </summary>
        private bool isSerialPortConnected()
        {
            // 检查串口是否连接
            string[] availableSerialPorts = System.IO.Ports.SerialPort.GetPortNames();
            // The comparison is exact and case-sensitive; a null portName never matches.
            foreach (var item in availableSerialPorts)
            {
                if (item == portName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 方法功能：扫描串口路径
        /// 输入参量：无
        /// 返回结果：无
        /// </summary>
        private void comboBox_PortNumber_DropDownOpened(object sender, EventArgs e)
        {
            // The list is rebuilt from scratch each time the drop-down opens, so it shows the
            // ports present at that moment.
            int i = 0;
            this.comboBox_PortNumber.Items.Clear();// 清空列表

            // 扫描串口并添加到 ComboBox
            string[] ArrayPortName = System.IO.Ports.SerialPort.GetPortNames();
            while (i != ArrayPortName.Length)
            {
                this.comboBox_PortNumber.Items.Add(ArrayPortName[i]);
                i++;
            }
        }

        /// <summary>
        /// 方法功能：初始化波特率
        /// 输入参量：无
        /// 返回结果：无
        /// </summary>
  
        public void myComboBox_BaudRate()
        {
            // 波特率
            comboBox_BaudRate.Items.Add("1200");
            comboBox_BaudRate.Items.Add("2400");
            comboBox_BaudRate.Items.Add("4800");
            comboBox_BaudRate.Items.Add("9600");
            comboBox_BaudRate.Items.Add("14400");
            comboBox_BaudRate.Items.Add("19200");
            comboBox_BaudRate.Items.Add("38400");
            comboBox_BaudRate.Items.Add("43000");
            comboBox_BaudRate.Items.Add("57600");
            comboBox_BaudRate.Items.Add("76800");
            comboBox_BaudRate.Items.Add("115200");
            comboBox_BaudRate.Items.Add("128000");
            comboBox_BaudRate.Items.Add("230400");
            comboBox_BaudRate.Items.Add("256000");
            comboBox_BaudRate.Items.Add("460800");
            comboBox_BaudRate.Items.Add("921600");
            comboBox_BaudRate.Items.Add("1382400");
            // Index 15 selects "921600" as the default baud rate.
            comboBox_BaudRate.SelectedIndex = 15;


            // 数据位
            comboBox_DataBit.Items.Add("8");
            comboBox_DataBit.Items.Add("7");
            comboBox_DataBit.Items.Add("6");
            comboBox_DataBit.Items.Add("5");
            // Default data bits "8"; "1" below is the default stop bit.
            comboBox_DataBit.SelectedIndex = 0;
            // 停止位
            comboBox_StopBit.Items.Add("1");
            comboBox_StopBit.Items.Add("2");
            comboBox_StopBit.SelectedIndex = 0;
        }

        /// <summary>
        /// Thread entry for the upload started by button_Send_Click; the bool result of
        /// YmodemUploadFile is discarded.
        /// </summary>
        private void hexfileloadthread()
        { 
            YmodemUploadFile();
        }
        /// <summary>
        /// 方法功能：调试区显示
        /// 输入参量：str(文字)
        /// 返回结果：无
        /// </summary>
        private void ShowMsg(string str)
        {
            // Invoke blocks the calling thread until the UI thread has replaced the whole log
            // text. Called from the UI thread itself, it runs inline.
            this.Dispatcher.Invoke(
            new Action(() => { textBox_Log.Text = str; textBox_Log.ScrollToEnd(); }));
        }

        private void ShowLog(string str)
        {
            // The time is joined to the message with no separator, for example "12:00:05开始发送".
            this.Dispatcher.Invoke(
                new Action(() => { txb_section.AppendText(DateTime.Now.ToString("HH:mm:ss") + str + "\r\n");
                    txb_section.ScrollToEnd();
                }));
        }
        /// <summary>
        /// 事件功能：清空接收区
        /// </summary>
        private void button_CleanReceive_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from the clearing steps is swallowed silently.
            try
            {
                this.textBox_Log.Text = null;
                // 清空 StringBuilder
                hexBuilder.Clear();
                asciiBuilder.Clear();
                // The receive thread enqueues under the same lock, so the queues are cleared
                // without a concurrent enqueue.
                lock (queueLock)
                {
                    hexQueue.Clear();
                    asciiQueue.Clear();
                }
                if (serialPort1.IsOpen)
                {  
                    // Bytes already read into the queues are cleared separately above. This only
                    // drops bytes still waiting in the driver.
                    serialPort1.DiscardInBuffer();//清除串口接受缓存
                }
                ShowLog("接收区已清空");
            }
            catch
            { 
            }
        }

        /// <summary>
        /// 事件功能：清空发送区
        /// </summary>
        private void button_CleanSend_Click(object sender, RoutedEventArgs e)
        {
            // Clearing path and resetting the button label below puts the next Send back on the
            // text branch.
            this.path = null;
            this.textBox_Send.Text = null;
            if (serialPort1.IsOpen)
            {   
                // Drops bytes already written but not yet sent by the driver.
                serialPort1.DiscardOutBuffer();//清除串口传输缓存
            }
            ShowLog("发送区已清空");
            this.button_Send.Content = "发送(S)";
        }

        

        /// <summary>
        /// 方法功能：清空发送区
        /// 输入参量：
        /// 返回结果：无
        /// </summary>
        private void image_CleanSend_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the image does the same as clicking the clear-send button.
            button_CleanSend_Click(sender, e);
        }

        /// <summary>
        /// 方法功能：清空接收区
        /// 输入参量：
        /// 返回结果：无
        /// </summary>
        private void image_CleanReceive_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the image does the same as clicking the clear-receive button.
            button_CleanReceive_Click(sender, e);
        }
        /// <summary>
        /// 功能：选择文件
        /// </summary>
        private void button_SelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                openFileDialog = new OpenFileDialog();
                openFileDialog.Title = "选择文件";
                openFileDialog.Filter = "BIN文件|*.bin";

                // A cancelled dialog leaves path, the text box and the label unchanged.
                if (openFileDialog.ShowDialog() == true)
                {
                    this.path = openFileDialog.FileName;
                    this.textBox_Send.Text = path;
                    this.button_Send.Content = "发送文件";
                    // Opening the file here makes an unreadable file fail at selection time,
                    // before any upload starts.
                    this.fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    // The whole-KB count is rounded up, so a 2500-byte file gives 3 and a
                    // 2048-byte file gives 2. Progress is packetNumber / sectors × 100.
                    this.sectors = ((int)this.fileStream.Length + 1023) / 1024 ;
                    // The name is rebuilt from name-without-extension plus extension, which gives
                    // the same text as the full file name.
                    this.ShowLog("文件总字节数：" + this.fileStream.Length.ToString() + "\r\n文件名：" + System.IO.Path.GetFileNameWithoutExtension(path) + System.IO.Path.GetExtension(path) + "\r\n扇区数：" + sectors.ToString());
                }
            }
            catch (Exception ex) 
            {  
                // 文件打开失败时退回文本发送
                this.path = null;
                // path, the text box and the label must be reset together, because
                // button_Send_Click decides between file and text mode from the label and checks
                // path against the text box.
                this.textBox_Send.Text = null;
                this.button_Send.Content = "发送(S)";
                MessageBox.Show("文件打开失败：" + ex.Message);
            } 
            finally
            { 
                // Runs after a cancel as well. Closing a FileStream that an earlier selection
                // already closed does nothing.
                if (fileStream != null) fileStream.Close();
            }
        }   


        /// <summary>
        /// 事件功能：发送数据
        /// 输入参量：
        /// 返回结果：无
        /// </summary>
        private void button_Send_Click(object sender, RoutedEventArgs e)
        {
            // File mode is chosen from the button label, which only a successful file selection
            // sets to 发送文件.
            if ("发送文件" == this.button_Send.Content.ToString()) { ///发送文件
                // If the text box was edited after selection, the mismatch sends control to the
                // branch that resets and asks for a new file.
                if(path == this.textBox_Send.Text.Trim() ) { ///path正确
                    // Only checks that both combo boxes have text; the open-port check comes next.
                    if (this.comboBox_BaudRate.Text.Trim().Length != 0 && this.comboBox_PortNumber.Text.Trim().Length != 0)
                    { ///已设置串口
                        if (serialPort1.IsOpen)
                        { ///串口已开
                            this.button_Send.Content = "正在发送";
                            // The button stays disabled until the upload's finally block enables
                            // it again.
                            this.button_Send.IsEnabled = false;
                            ShowLog("开始发送");
                            // The upload blocks for up to 10 seconds on each read, so it runs off
                            // the UI thread.
                            Thread t = new Thread(hexfileloadthread);
                            t.IsBackground = true;
                            t.Start();
                        }
                        else { ///串口未开
                            ShowLog("串口未打开");
                            MessageBox.Show("请打开串口"); return;
                        }
                    }
                    else
                    {///未设置串口
                        ShowLog("串口未设置");
                        MessageBox.Show("未设置串口");
                        return;
                    }
                }
                else
                {////path不正确
                    this.path = null;
                    this.textBox_Send.Text = null;
                    this.button_Send.IsEnabled = true;
                    this.button_Send.Content = "发送(S)";
                    MessageBox.Show("文件已更改，请重新选择文件"); 
                    return;
                }
            }
            else
            {
                if (serialPort1.IsOpen)
                {   ///串口发送普通消息
                    try
                    {

                        // The encoding only affects the string Write below; the hex branch writes
                        // raw bytes.
                        serialPort1.Encoding = Encoding.GetEncoding("GB2312");//设置文本编码格式为GB2312
                        string sendData = this.textBox_Send.Text;
                        // Hex mode goes through HexStrTobyte and SendData. SendData shows its own
                        // error box, so a false result returns before the success log and keeps
                        // the typed text. Non-hex characters make Convert.ToByte throw, and the
                        // catch below shows that error.
                        if (checkBox_Hex.IsChecked != true)
                        {
                            serialPort1.Write(sendData);
                        }
                        else if (!SendData(HexStrTobyte(sendData)))
                        {
                            return;
                        }

                        ShowLog("发送成功:" + sendData);
                        this.textBox_Send.Text = null;
                        this.path = null;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("错误：" + ex.Message);
                    }
                }
                else
                {
                    MessageBox.Show("请先打开串口！");
                }
            }
            
            

        }

        /// <summary>
        /// 事件功能：勾选16进制显示
        /// 输入参量：
        /// 返回结果：
        /// </summary>
        private void CheckBox_Hex_Show_Checked(object sender, RoutedEventArgs e)
        {
            // The flag is set before the redraw so that later UpdateMsgDisplay calls also show
            // hex.
            isHexDisplay = true;
            // This shows the hexQueue/asciiQueue contents that UpdateMsgDisplay fills.
            lock (queueLock)
            {
                // ShowMsg is called from the UI thread here, so its Invoke runs inline while
                // queueLock is held.
                ShowMsg(string.Join("", hexQueue));
            }
        }
        /// <summary>
        /// 事件功能：取消16进制显示
        /// </summary>
        private void CheckBox_Hex_Show_Unchecked(object sender, RoutedEventArgs e)
        {
 
            //回复原本显示
            isHexDisplay = false;
            lock (queueLock)
            {
                ShowMsg(string.Join("", asciiQueue));
            }
        }
        /// <summary>
        /// 事件功能：定时发送 01 03 00 00 00 24 45 C0  方法
        /// 输入参量：
        /// 返回结果：
        /// </summary>
        private void AutoSendTimer_Tick(object sender, EventArgs e)
        {
            // The disconnect poll can close the port without stopping this timer, so the IsOpen
            // check keeps Write from being called on a closed port.
            if (this.serialPort1.IsOpen)
            {
                //发送数据  
                serialPort1.Write(autoSendData, 0, autoSendData.Length);
            }
        }
        /// <summary>
        /// 事件功能：自动发送
        /// </summary>
        private void CheckBox_Auto_Send_Checked(object sender, RoutedEventArgs e)
        {   
            if (this.serialPort1.IsOpen)
            { /// 解析自动发送间隔时间，如果解析失败或为空，则默认为 20 毫秒
                int interval;
                // For example "50" gives 50 ms. Text such as "abc", or a value of "0" or below,
                // gives 20 ms.
                if (int.TryParse(autosendtimeTextBox.Text, out interval) && interval > 0)
                {// 使用解析成功的自动发送间隔时间
                    autoSendTimer.Interval = TimeSpan.FromMilliseconds(interval);
                }
                else
                {///解析失败，使用默认值
                    autoSendTimer.Interval = TimeSpan.FromMilliseconds(20);
                }
                // The interval box is locked while sending and unlocked again by the Unchecked
                // handler.
                autosendtimeTextBox.IsReadOnly = true;
                autoSendTimer.Start();
                Console.WriteLine("自动发送已启动！");
            }
            else
            {///未打开串口
                MessageBox.Show("串口未打开！");
            }
           
        }
        /// <summary>
        /// 事件功能：停止自动发送
        /// </summary>
        private void CheckBox_Auto_Send_Unchecked(object sender, RoutedEventArgs e)
        {
            // Stopping the timer ends auto-send at once; no queued write is cancelled.
            autoSendTimer.Stop();
            autosendtimeTextBox.IsReadOnly = false;
            Console.WriteLine("自动发送已暂停！");
        }
        /// <summary>
        /// 事件功能：打开串口
        /// 输入参量：获取波特率
        /// 返回结果：对文本和控件进行处理并提示用户
        /// </summary>
        private async void button_Port_Click(object sender, RoutedEventArgs e)
        {
            // Both combo boxes must have text even for closing; otherwise only the error box
            // appears.
            if (this.comboBox_BaudRate.Text.Trim().Length != 0 && this.comboBox_PortNumber.Text.Trim().Length != 0)
            {
                if (serialPort1.IsOpen)
                {///关闭串口
                    // The label changes before the close is attempted, so it reads 打开串口 even when
                    // closing fails.
                    this.button_Port.Content = "打开串口";
                    try
                    {
                        
                        autoSendTimer.Stop(); 
                        // Setting IsChecked to false raises the Unchecked handler, which also
                        // stops the timer and unlocks the interval box.
                        checkBox_Auto_Send.IsChecked = false;//停止自动发送
                        stopwatch.Stop();
                        // The await gives the UI thread back during the pause, and the rest of the
                        // handler resumes on the UI thread.
                        await Task.Delay(100); 
                        //等待串口数据处理
                        // 检查串口是否打开，再执行关闭操作
                        if (serialPort1.IsOpen)
                        {
                            serialPort1.Close();  // 如果串口已打开，关闭它
                        }
                        serialPort1.Close();
                    }
                    catch (Exception ) 
                    {
                        MessageBox.Show("关闭异常");
                        serialPort1.Close();
                    }
                }
                else
                {///打开串口
                    try
                    {
                        // 设置串口号
                        serialPort1.PortName = this.comboBox_PortNumber.Text;
                        // Kept separately so the disconnect poll can look for this name after the
                        // port has closed.
                        portName = this.comboBox_PortNumber.Text;
                        // 设置串口波特率
                        serialPort1.BaudRate = int.Parse(this.comboBox_BaudRate.Text);
                        // 设置串口DataBits
                        serialPort1.DataBits = int.Parse(this.comboBox_DataBit.Text);
                        // 设置串口StopBits
                        serialPort1.StopBits = (System.IO.Ports.StopBits)int.Parse(this.comboBox_StopBit.Text);
                        //注册回调函数
                        serialPort1.DataReceived -= Com_DataReceived;
                        serialPort1.DataReceived += Com_DataReceived;
                        // 打开串口
                        serialPort1.Open();
                        // 清空日志文件
                        if (System.IO.File.Exists(hexLogPath))
                        {
                            System.IO.File.Delete(hexLogPath);
                        }
                        if (System.IO.File.Exists(asciiLogPath))
                        {
                            System.IO.File.Delete(asciiLogPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The message includes the whole exception text, not just its message.
                        MessageBox.Show("端口被占用" + ex);
                        this.button_Port.Content = "打开串口";
                        serialPort1.Close();
                        return;
                    }
                    this.button_Port.Content = "关闭串口";
                    // Restarting here zeroes the frame-rate window at connection time.
                    stopwatch.Restart();
                }
            }
            else
            { ///未设置串口信息
                MessageBox.Show("打开错误,未设置端口号或波特率");
            }
        }

        /// <summary>
        /// 方法功能：16进制字符串转byte数组
        /// 输入参量：要转换的16进制字符串hexString
        /// 返回结果：转换结果
        /// </summary>
        private byte[] HexStrTobyte(string hexString)
        {
            // Worked example: "01 0A F" becomes "010AF". Its odd length gets a trailing space,
            // giving "010AF ". The three pairs "01", "0A" and "F " (trimmed to "F") become the
            // bytes 1, 10 and 15, so an odd final digit becomes its own byte.
            hexString = hexString.Replace(" ", "");//去除字符串中的空格
            if ((hexString.Length % 2) != 0)//如果16进制字符串的长度不是二的倍数，后面补个空格
                hexString += " ";//补空格
            byte[] returnBytes = new byte[hexString.Length / 2];//声明byte数组，字符串长度二除是byte数组的长度
            for (int i = 0; i < returnBytes.Length; i++)//字符串一位就是4个二进制位          
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2).Trim(), 16);//两位两位转为二进制并转为byte数组
            return returnBytes;
        }

        /// <summary>
        /// 串口发送数据
        /// </summary>
        /// <param name="data">要发送的数据</param>
        /// <returns>发送成功返回ture，失败返回fale</returns>
        public bool SendData(byte[] data)
        {
            // Failures are reported with a message box here as well as by the false result, so
            // callers do not show a second message.
            if (serialPort1.IsOpen)//判断串口是否打开
            {
                try
                {
                    serialPort1.Write(data, 0, data.Length);
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "发送失败");

                    return false;
                }
            }
            MessageBox.Show("串口未开启", "错误");
            return false;

        }




        /// <summary>
        /// 上位机下载文件函数
        /// </summary>
        /// <returns></returns>
        public bool YmodemUploadFile()  
        {
            // Block 0 carries the file name and size; data blocks count up from 1.
            packetNumber = 0;
            int invertedPacketNumber = 0xFF;
            // One 1024-byte buffer is reused for the header and for every data block, so each
            // block overwrites the last.
            byte[] data = new byte[1024];
            byte[] CRC = new byte[2];
            System.IO.FileStream fileStream = null;
            ShowLog("开始烧录");
            DateTime currentTime1 = DateTime.Now;
            // This single byte is written to the receiver before the code waits for its 'C'.
            byte[] dt = { 0x31 };//"1"
            try
            {  
                // This local stream hides the field of the same name and is the one closed in
                // finally.
                fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // The receive handler would read the receiver's 'C' and ACK bytes, so it is
                // removed for the upload and added back in finally.
                serialPort1.DataReceived -= Com_DataReceived;
                try
                {
                    // A single byte is written first, and then the code waits for the receiver to
                    // send 'C'. If the write fails the upload stops through finally.
                    serialPort1.Write(dt, 0, 1);
                }
                catch 
                {  
                    MessageBox.Show("请检查串口连接");
                    // Returning here still runs finally, which reattaches the receive handler and
                    // resets the Send button.
                    return false;
                }
                Thread.Sleep(100);
                
                ShowLog("等待串口响应...");
                // The 10-second timeout applies to every ReadTo and ReadByte below. A timeout
                // outside the local try blocks ends up in the TimeoutException catch.
                serialPort1.ReadTimeout = 10000;
                
                try
                {  
                    // ReadTo consumes everything up to and including the first 'C' and discards
                    // it.
                    serialPort1.ReadTo("C");
                }
                catch 
                {
                    MessageBox.Show("等待C响应超时"); 
                    return false; 
                }

                ShowLog("正在发送带有文件名和文件大小的初始包 ...");
                // STX 0x02 marks a 1024-byte block; the header goes out as block 0 with inverted
                // number 0xFF. The CRC array passed in is not used; the method computes its own.
                sendYmodemInitialPacket(0x02, packetNumber, invertedPacketNumber, data, 1024, path, fileStream, CRC, 2);

                // 检查是否收到文件 ACK
                Thread.Sleep(500);
                // After the header the receiver must answer with ACK (0x06) and then 'C' (0x43),
                // in that order; any other byte stops the upload.
                if (serialPort1.ReadByte() != 0x06)
                {
                    MessageBox.Show("发送初始包失败,未收到ACK响应"); return false;
                }

                // 检查是否收到 C
                var CB2 = serialPort1.ReadByte();
                if (CB2 != 0x43)
                {
                    MessageBox.Show("发送初始包失败，未收到C响应"); return false;
                }

                ShowLog("准备发送数据包...");
                int numBytesRead;
                do
                {
                    // A return of 0 means the file ended exactly on a block boundary, so no empty
                    // block is sent. A short read is padded with zeros and becomes the last block.
                    // Example: a 2500-byte file is read as 1024, 1024 and 452 bytes, and the third
                    // block carries 572 zero bytes.
                    numBytesRead = fileStream.Read(data, 0, 1024);
                    switch (numBytesRead)
                    {
                        case 0:
                            goto send;
                        case 1024:

                            break;
                        default:
                            for (int k = numBytesRead; k < 1024; k++)
                            {
                                data[k] = 0x0;
                            }
                            break;
                    } 
                    // Incremented before sending, so the first data block is number 1.
                    packetNumber++;
                    // Each update runs on its own short thread and reads the packetNumber field
                    // when it runs. Example: with 3 sectors, block 2 shows 66.67.
                    new Thread(() =>
                    {
                        progressBar.Dispatcher.Invoke(() =>
                        {
                            progressBar.Value = (float)packetNumber / sectors * 100; 
                        });
                    })
                    { IsBackground = true }.Start();
                    Console.WriteLine(packetNumber);  
                    // Example: block 1 gives 254, and block 256 gives 255. sendYmodemPacket sends
                    // the number itself as its low byte, so block 256 goes out as 0.
                    invertedPacketNumber = 255 - (packetNumber % 256);
                    Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);
                    // The CRC covers the full 1024 bytes, padding included, starting from the zero
                    // initial value.
                    CRC = crc.ComputeChecksumBytes(data); 
                    sendYmodemPacket(0x02, packetNumber, invertedPacketNumber, data, 1024, CRC, 2); //发送数据包
                    ShowLog("扇区" + packetNumber.ToString() + "传输成功");  
                    // Any reply other than ACK ends the upload; the block is not resent.
                    if (serialPort1.ReadByte() != 0x06)
                    {
                        MessageBox.Show("发送数据包失败");
                        return false;
                    }
                } while (numBytesRead == 1024);
                  // A receiver that answers EOT with NAK gets a second EOT, and its ACK and 'C' are
                  // read before the closing packet; an ACK goes straight on to the closing packet.
                  send: //跳出该循环时发送EOT传输结束信号
                       serialPort1.Write(new byte[] { 0x04 }, 0, 1);
                // 0x15 is NAK.
                if (serialPort1.ReadByte() == 0x15)
                {
                    serialPort1.Write(new byte[] { 0x04 }, 0, 1);
                    serialPort1.ReadTo("C");
                }

                //文件结束包
                packetNumber = 0;
                // The closing block is block 0 again, with inverted number 0xFF.
                invertedPacketNumber = 0xFF;
                // A fresh all-zero buffer: a header block with an empty name tells the receiver
                // that no more files follow.
                data = new byte[1024];
                CRC = new byte[2];

                ShowLog("正在发送尾包...");
                sendYmodemClosingPacket(0x02, packetNumber, invertedPacketNumber, data, 1024, CRC, 2);

                // Without a final ACK the upload is reported as failed, even though every data
                // block was acknowledged.
                if (serialPort1.ReadByte() != 0x06)
                {
                    Console.WriteLine("传输失败");
                    ShowLog("传输失败");
                    return false;
                }

                //资源释放放在finally里面

            }
            catch (TimeoutException )
            {
                // Covers any ReadByte or ReadTo that waited longer than the 10-second ReadTimeout.
                ShowLog("串口响应超时");
                return false;
            }
            catch (Exception e)
            {
                ShowLog("发送失败" + e);
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns inside try, so the file is
                // closed and the receive handler is attached exactly once again.
                if (fileStream != null)
                    fileStream.Close();
                serialPort1.DataReceived -= Com_DataReceived;
                serialPort1.DataReceived += Com_DataReceived;
                // The UI reset is handed to a new background thread, which calls Invoke on the
                // dispatcher.
                new Thread(() =>
                {
                    button_Send.Dispatcher.Invoke(() =>
                    {
                        this.button_Send.Content = "发送(S)";
                        this.button_Send.IsEnabled = true;
                    });
                    textBox_Send.Dispatcher.Invoke(() =>
                    {
                        textBox_Send.Text = null;
                    });
                }) { IsBackground = true }.Start();
            }
            // Reached only on success, because every failure path returns before it.
            packetNumber = sectors;
            Console.WriteLine("下载成功");  
            
            // Elapsed time covers everything from the first byte written to the final ACK.
            TimeSpan timeDifference = DateTime.Now - currentTime1;
            ShowLog("烧录成功，耗时:" + timeDifference.ToString());
            return true;
        }

        /// <summary>
        /// 发送Ymodem初始包
        /// </summary>
        /// <param name="STX"></param>
        /// <param name="packetNumber"></param>
        /// <param name="invertedPacketNumber"></param>
        /// <param name="data"></param>
        /// <param name="dataSize"></param>
        /// <param name="path"></param>
        /// <param name="fileStream"></param>
        /// <param name="CRC"></param>
        /// <param name="crcSize"></param>
        private void sendYmodemInitialPacket(byte STX, int packetNumber, int invertedPacketNumber, byte[] data, int dataSize, string path, System.IO.FileStream fileStream, byte[] CRC, int crcSize)
        {
            // 文件名 + NULL + 文件大小 + NULL + 填充数据
            string fileName = System.IO.Path.GetFileName(path);
            // The size is sent as decimal text, for example "2500".
            string fileSize = fileStream.Length.ToString();

            // 将文件名转换为字节数组，并赋值到 data 数组的前 n 个元素
            int i = 0;
            // Each UTF-16 character is cast to a byte, keeping only its low 8 bits. Example:
            // "app.bin" at 2500 bytes fills the block with "app.bin", 0, "2500", 0 and then zeros.
            // A name and size together longer than 1022 characters would index past the array and
            // throw, and the caller's catch logs it.
            while (i < fileName.Length && fileName[i] != 0x00)
            {
                data[i] = (byte)fileName[i];
                i++;
            }
            //  在文件名后面添加 0x00 字节
            data[i] = 0x00;

            //  将文件大小转换为字节数组，并赋值到 data 数组的后 n 个元素
            int j = 0;
            while (j < fileSize.Length && fileSize[j] != 0x00)
            {
                data[i + 1 + j] = (byte)fileSize[j];
                j++;
            }

            // 在文件大小后面添加 0x00 字节
            data[i + 1 + j] = 0x00;

            // 剩余的数据填充为 0x00
            for (int k = i + 1 + j + 1; k < dataSize; k++)
            {
                data[k] = 0x00;
            }
            ///计算 CRC      
            Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);
            // Assigning CRC changes only this method's parameter; the caller's array is not
            // touched, and the new value is passed on below.
            CRC = crc.ComputeChecksumBytes(data);

            // 发送初始包
            sendYmodemPacket(STX, packetNumber, invertedPacketNumber, data, dataSize, CRC, crcSize);
        }

        /// <summary>
        /// 发送Ymodem结束包
        /// </summary>
        /// <param name="STX"></param>
        /// <param name="packetNumber"></param>
        /// <param name="invertedPacketNumber"></param>
        /// <param name="data"></param>
        /// <param name="dataSize"></param>
        /// <param name="CRC"></param>
        /// <param name="crcSize"></param>
        private void sendYmodemClosingPacket(byte STX, int packetNumber, int invertedPacketNumber, byte[] data, int dataSize, byte[] CRC, int crcSize)
        {
            // 计算 CRC
            Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);
            // The CRC is taken over whatever data holds; YmodemUploadFile passes a fresh all-zero
            // buffer here.
            CRC = crc.ComputeChecksumBytes(data);

            // 发送结束包
            sendYmodemPacket(STX, packetNumber, invertedPacketNumber, data, dataSize, CRC, crcSize);
        }

        /// <summary>
        /// 发送Ymodem数据包
        /// </summary>
        /// <param name="STX"></param>
        /// <param name="packetNumber"></param>
        /// <param name="invertedPacketNumber"></param>
        /// <param name="data"></param>
        /// <param name="dataSize"></param>
        /// <param name="CRC"></param>
        /// <param name="crcSize"></param>
        private void sendYmodemPacket(byte STX, int packetNumber, int invertedPacketNumber, byte[] data, int dataSize, byte[] CRC, int crcSize)
        {
            // 发送 STX
            serialPort1.Write(new byte[] { STX }, 0, 1);

            // 发送序列号
            serialPort1.Write(new byte[] { (byte)packetNumber }, 0, 1);

            // 发送反序列号
            serialPort1.Write(new byte[] { (byte)invertedPacketNumber }, 0, 1);

            // 发送数据
            serialPort1.Write(data, 0, dataSize);

            // 发送 CRC
            serialPort1.Write(CRC, 0, crcSize);
        }

        // 数据接收回调函数
        private void Com_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {

            // Runs on a SerialPort worker thread, not the UI thread.
            int[] pressureValues;
            try
            { 
                // 延时16ms，等待数据接收完整 
                Thread.Sleep(16);
                // 获取缓冲区中的数据
                int buffer_count = this.serialPort1.BytesToRead;
                // Zero bytes can be waiting when an earlier call already read them.
                if (buffer_count == 0)
                    return;
                // 读取接收缓冲区中的数据
                byte[] receivedData = new byte[buffer_count];
                serialPort1.Read(receivedData, 0, receivedData.Length);
                // Every chunk is shown and logged, whether or not it is a frame.
                UpdateMsgDisplay(receivedData);
                // Only a read of exactly 53 bytes is decoded; two frames read together (106 bytes)
                // are skipped.
                if (receivedData.Length != 53)
                {
                    return;
                }
                receivedCount++;//每次接收有数据的帧数计数
                // Example: 45 frames in a 1.02-second window give a rate of about 44.12, and then
                // the count and the stopwatch start again.
                if (stopwatch.Elapsed.TotalSeconds >= 1)
                {
                    // 每秒计数器就会在能收到的帧数/ 1
                    updateFrequency = receivedCount / stopwatch.Elapsed.TotalSeconds;
                    receivedCount = 0;
                    stopwatch.Restart();
                }
                 
                // 提取压力值
                pressureValues = new int[24];
                for (int i = 0; i < 24; i++)
                {
                    // Big-endian pairs from bytes 3 to 50: value 0 comes from bytes 3 and 4, value
                    // 23 from bytes 49 and 50. 0x0F followed by 0xFF gives 4095.
                    pressureValues[i] = (receivedData[3 + i * 2] << 8) | receivedData[4 + i * 2];
                }

                // 更新UI控件
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    pressureDataList.Add(pressureValues);
                    UpdatePressureGraph(pressureValues);

                    UpdateFrequencyDisplay(updateFrequency);
                }));
            }
            catch (Exception ex)
            {

                // Invoke holds this receive thread until the message box is closed.
                this.Dispatcher.Invoke(() => MessageBox.Show($"串口数据接收错误: {ex.Message}"));
            }
        }
        /// <summary>
        /// Keeps the whole history in the two builders instead of a capped queue, decodes the text
        /// as ASCII rather than UTF-8, and writes no log.
        /// </summary>
        private void UpdateMsgDisplay2(byte[] receivedData)
        {
            // 将接收到的数据转换为十六进制格式并追加到 StringBuilder
            hexBuilder.Append(BitConverter.ToString(receivedData).Replace("-", ""));

            // 将接收到的数据转换为 ASCII 编码并追加到 StringBuilder
            asciiBuilder.Append(Encoding.ASCII.GetString(receivedData));

            // 根据当前显示模式获取要显示的字符串
            string hexString = hexBuilder.ToString();
            string asciiString = asciiBuilder.ToString();
            string resultString = isHexDisplay ? hexString : asciiString;

            // 显示信息到文本框
            ShowMsg(resultString);
        }
        private void UpdateMsgDisplay(byte[] receivedData)
        {
            // Uppercase hex with no separators: the bytes 0x01 and 0xAB give "01AB".
            string hexMessage = BitConverter.ToString(receivedData).Replace("-", "");
            // Each chunk is decoded separately, so a multi-byte UTF-8 character split across two
            // reads does not decode correctly.
            string asciiMessage = Encoding.UTF8.GetString(receivedData);

            // 更新队列
            lock (queueLock)
            {
                // Once 100 chunks are held, each new chunk drops the oldest one, so the display
                // never holds more than 100 chunks.
                if (hexQueue.Count >= MaxQueueSize)
                {
                    hexQueue.Dequeue(); // 丢弃最旧数据
                }
                hexQueue.Enqueue(hexMessage);

                if (asciiQueue.Count >= MaxQueueSize)
                {
                    asciiQueue.Dequeue();
                }
                asciiQueue.Enqueue(asciiMessage);
            }

            // 更新UI控件
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (queueLock)
                {
                    if (isHexDisplay)
                    {
                        ShowMsg(string.Join("", hexQueue));
                    }
                    else
                    {
                        ShowMsg(string.Join("", asciiQueue));
                    }
                }
            }));

            // The lock is reentrant, so FlushLogBuffer can take fileLock again inside this block
            // on the same thread.
            lock (fileLock)
            {
                // 将全局日志内容追加到缓冲区
                hexBuffer.Append(hexMessage);
                asciiBuffer.Append(asciiMessage);

                // 检查缓冲区是否达到阈值
                if (hexBuffer.Length > bufferThreshold || asciiBuffer.Length > bufferThreshold)
                {
                    FlushLogBuffer(); // 刷新缓冲区到全局文件
                }
            }

        }


        /// <summary>
        /// 保存数据到日志文件
        /// </summary>
        private void SaveToLogFile(string hexMessage, string asciiMessage)
        {
            try
            {
                System.IO.File.AppendAllText(hexLogPath, hexMessage);
                System.IO.File.AppendAllText(asciiLogPath, asciiMessage);
            }
            catch (Exception ex)
            {
                // 在UI线程显示错误
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MessageBox.Show($"日志写入错误: {ex.Message}");
                }));
            }
        }

        /// <summary>
        /// Called both from the one-second timer and when a buffer grows past bufferThreshold.
        /// </summary>
        private void FlushLogBuffer()
        {
            lock (fileLock)
            {
                // Empty buffers mean nothing is scheduled.
                if (hexBuffer.Length == 0 && asciiBuffer.Length == 0)
                    return;

                // The append runs on a pool thread, which takes the lock again, so data appended
                // meanwhile is neither cleared unwritten nor read while it is being appended.
                Task.Run(() =>
                {
                    lock (fileLock)
                    {
                        try
                        {
                            // File.AppendAllText creates a missing log file, so the deletions on
                            // port open do not stop logging.
                            System.IO.File.AppendAllText(hexLogPath, hexBuffer.ToString());
                            System.IO.File.AppendAllText(asciiLogPath, asciiBuffer.ToString());
                            // The buffers are cleared only after both appends succeed, so after an
                            // exception the text stays buffered and is written again at the next
                            // flush.
                            hexBuffer.Clear();
                            asciiBuffer.Clear();
                        }
                        catch (Exception ex)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                MessageBox.Show($"日志写入错误: {ex.Message}");
                            }));
                        }
                    }
                });
            }
        }
        private Brush GetPressureColor(int pressureValue)
        {
            // 根据压力值计算颜色（0-4095映射为红-蓝）
            double ratio = (double)pressureValue / 4095;

            // 颜色插值算法（示例实现）
            byte red = (byte)(255 * (1 - ratio));
            byte green = 0;
            byte blue = (byte)(255 * ratio);

            return new SolidColorBrush(Color.FromRgb(red, green, blue));
        }
        /// <summary>
        /// Example: a width of 30 gives 4 + 6 = 10. A width of 50 gives 14, which is capped at 12,
        /// and narrow bars never go below 4.
        /// </summary>
        private double CalculateFontSize(double dataLength)
        {
            // 定义最小和最大字体大小
            double minSize = 4;
            double maxSize = 12;

            // 根据长度线性插值字体大小
            double fontSize = minSize + (dataLength * 0.2); // 缩放比例可根据需求调整

            // 限制字体大小在范围内
            fontSize = Math.Max(minSize, Math.Min(maxSize, fontSize));

            return fontSize;
        }
        private void UpdatePressureGraph(int[] pressures)
        {

            
            // The whole chart is rebuilt for each decoded frame.
            pressureCanvas.Children.Clear();  // 清除旧的图形
                                              // 定义数据范围
            double maxX = 4095; // 最大压力值

            // Before the first layout pass ActualHeight and ActualWidth are 0, so every bar then
            // has zero size.
            double canvasHeight = pressureCanvas.ActualHeight;
            double canvasWidth = pressureCanvas.ActualWidth;

            // 计算比例
            double scaleY = canvasHeight / maxX;
            double barWidth = canvasWidth / pressures.Length;  // 每个条形图的宽度

            // 创建折线图
            var polyline = new System.Windows.Shapes.Polyline
            {
                Stroke = Brushes.Red,
                StrokeThickness = 2,
                FillRule = FillRule.EvenOdd
            };

            // 创建存储控件的列表
            List<UIElement> uiElements = new List<UIElement>();

            for (int i = 0; i < pressures.Length; i++)
            {
                // 计算每个柱形的高度
                double x = i * barWidth;
                // Canvas y grows downward, so the bar's top is placed at the canvas height minus
                // the scaled value.
                double y = canvasHeight - (pressures[i] * scaleY);

                // 根据压力值获取颜色
                Brush color =  GetPressureColor(pressures[i]);  
                // 创建柱状图

                var rect = new System.Windows.Shapes.Rectangle
                {
                    Width = barWidth, //条形图宽度
                    Height = canvasHeight - y,
                    Fill = color,  
                    Margin = new Thickness(x, y, 0, 0)
                };

                uiElements.Add(rect);

                // Polyline 加点
                polyline.Points.Add(new System.Windows.Point(x + barWidth / 2, y));

                // 添加压力点
                double fontSize = CalculateFontSize(barWidth);
                var label = new TextBlock
                {
                    Text = pressures[i].ToString(),
                    Foreground = Brushes.White,  
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,  
                    FontSize = Math.Max(4, fontSize),  // 最小字体大小为4
                };
                // The label starts 10 pixels left of the bar's centre and 5 pixels below the bar
                // top.
                label.Margin = new Thickness(x + barWidth / 2 - 10, y + 5, 0, 0);  // 偏移10像素防止覆盖柱状图
                uiElements.Add(label);
            }
            // 将所有控件添加到Canvas中
            foreach (var element in uiElements)
            {
                // Bars and labels are added first and the line last, so the line is drawn on top
                // of them.
                pressureCanvas.Children.Add(element);
            }

            // 将折线图添加到画布
            pressureCanvas.Children.Add(polyline);
        }

        /// <summary>
        /// 更新帧率
        /// </summary>
        /// <param name="frequency"></param>
        private void UpdateFrequencyDisplay(double frequency)
        {
            // F2 shows two decimals, for example "更新频率: 44.12 次/秒".
            label_Freq.Content = $"更新频率: {frequency:F2} 次/秒";
        }
        /// <summary>
        /// 发送读取压力数据指令 01 03 00 00 00 18 45 C0
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Fetch_Click(object sender, RoutedEventArgs e)
        { 
                   // Writes the same bytes as one auto-send tick.
                   if (serialPort1.IsOpen)
                   {
                       serialPort1.Write(autoSendData, 0, autoSendData.Length);
                       ShowLog("数据已发送！");
                   }
                   else
                   {
                       ShowLog("串口未打开！");
                       MessageBox.Show("串口未打开！");
                   }
                }

        /// <summary>
        /// 关闭时释放串口和定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        { 
            // Runs when the host window closes; the Loaded handler makes sure it is registered
            // only once.
            if (serialPort1.IsOpen)
            {
                serialPort1.Close();
            }
            autoSendTimer.Stop();
            stopwatch.Stop();
        }

        private void button_csv_Click(object sender, RoutedEventArgs e)
        { 
            // With no decoded frames there is nothing to write, so no dialog opens.
            if (pressureDataList.Count == 0)
            {
                MessageBox.Show("没有可导出的数据！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // 弹出保存文件对话框
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV 文件 (*.csv)|*.csv",
                Title = "保存传感器数据",
                FileName = "SensorData.csv" // 默认文件名
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // false overwrites an existing file. StreamWriter with Encoding.UTF8 writes a
                    // byte-order mark first.
                    using (var writer = new System.IO.StreamWriter(saveFileDialog.FileName, false, Encoding.UTF8))
                    {
                        //写入csv文件
                        writer.WriteLine($"时间戳,{string.Join(",", Enumerable.Range(1, 24).Select(i => $"压力点{i}"))}");
                         
                        // The list is read on the UI thread, and frames are added to it on the UI
                        // thread too, so it cannot change during the loop.
                        foreach (var data in pressureDataList)
                        {
                            //时间戳
                            long timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                            string pressureValues = string.Join(",", data);//压力点数据
                            writer.WriteLine($"{timestamp},{pressureValues}");
                        }
                    }
                    MessageBox.Show("数据导出成功！", "成功", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"导出失败: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
