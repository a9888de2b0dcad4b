/*
 * Runs a serial-port page with three jobs: plotting numeric readings, sending typed text, and
 * uploading a .bin file in YMODEM-style 1024-byte blocks. The user opens a port (button_Port_Click
 * records portName), and a background thread checks every 500 ms that the port still exists,
 * resetting the page if it has gone. A 500 ms DispatcherTimer pulls bytes into dataQueue and
 * redraws the chart. Choosing a file sets path and sectors and puts the send button into file
 * mode. Sending then runs YmodemUploadFile on its own thread, which shares serialPort1,
 * packetNumber and sectors with the progress bar and reports through ShowLog.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Input;

namespace Ymodem
{
    /// <summary>
    /// page5/xaml 的交互逻辑
    /// </summary>
    public partial class Page5 : System.Windows.Controls.Page
    {
        /// <summary>
        /// Opened only to measure the chosen file's length, and closed again in the finally of
        /// button_SelectFile_Click.
        /// </summary>
        FileStream fileStream = null;
        private OpenFileDialog openFileDialog;
        private SerialPort serialPort1;
        string portName;
        /// <summary>
        /// Static, so it is shared by every Page5 instance, and each constructor adds one more Tick
        /// handler to the same timer.
        /// </summary>
        static DispatcherTimer readDataTimer = new DispatcherTimer();
        private int curValue = 0;
        private static byte[] ReData;

        private BackgroundWorker bwProgressBar = new BackgroundWorker();
        private List<byte> buffer = new List<byte>(4096);
        /// <summary>
        /// Readings shown on the chart, oldest first; UpdateQueueValue trims it once it holds more
        /// than 100.
        /// </summary>
        private Queue<double> dataQueue = new Queue<double>(100);
        //下位机初始接收字节
        int num = 1;
        /// <summary>
        /// Data bytes per block; it matches the STX value 2 sent with each block and is used to
        /// count sectors.
        /// </summary>
        const int blockSize = 1024;
        /// <summary>
        /// Current block number, written on the upload thread and read by the progress-bar
        /// callbacks started there.
        /// </summary>
        private int packetNumber = 0;
        private string path;
        private int sectors;//扇区数量

        /// <summary>
        /// Pieces from the latest '&amp;' split; its length also sets how many readings are dropped
        /// when the queue grows past 100.
        /// </summary>
        private string[] sensorMessage;

        private int[] intMessage;

        private delegate void FlushClient();


        public Page5()
        {
            InitializeComponent();
            // The combo boxes are filled before anything reads them, so the defaults chosen there
            // are in place when the page appears.
            myComboBox_BaudRate();
            serialPort1 = new SerialPort();

            InitChart();

            // The handler is attached here, but the timer runs only after
            // button_CleanReceive_Click starts it.
            readDataTimer.Tick += timeCycle;
            readDataTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);

            // This watcher loops for the page's lifetime; IsBackground lets the process exit while
            // it is still running.
            new Thread(() =>
            {
                while (true)
                {
                    this.button_Port.Dispatcher.Invoke(new Action(delegate {
                        // Before any port has been opened, portName is null and the check fails,
                        // but the button still reads "打开串口", so nothing is reset.
                        if (!isSerialPortConnected() && !"打开串口".Equals(button_Port.Content)) {
                            button_Port.Content = "打开串口";
                            // The vanished port is also taken out of the list so it cannot be
                            // chosen again until the list is rebuilt.
                            comboBox_PortNumber.Items.Remove(comboBox_PortNumber.SelectedItem);
                            if (serialPort1.IsOpen) {
                                serialPort1.Close();
                            }
                        }
                    }));
                    // A timed Join on the current thread blocks for 500 ms, which paces the loop.
                    Thread.CurrentThread.Join(500);
                }
            }){IsBackground = true}.Start();

            
        }

        /// <summary>
        /// Exact, case-sensitive comparison against the names the system lists now; a null portName
        /// never matches.
        /// </summary>
        private bool isSerialPortConnected() {
            string[] portArray = SerialPort.GetPortNames();
            int length = portArray.Length;
            for (int i = 0; i < length; i++) {
                if (portArray[i] == portName) {
                    return true;
                }
            }
            return false;
        }

        private void comboBox_PortNumber_DropDownOpened(object sender, EventArgs e)
        {
            int i = 0;
            // The list is rebuilt on each opening, so ports plugged in or removed since the last
            // look are reflected.
            comboBox_PortNumber.Items.Clear();
            string[] sPortNameArr = SerialPort.GetPortNames();
            int length = sPortNameArr.Length;
            for (i = 0; i < length; i++)
            {
                comboBox_PortNumber.Items.Add(sPortNameArr[i]);
            }
        }

        /// <summary>
        /// 波特率设置
        /// </summary>
        public void myComboBox_BaudRate()
        {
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
            // Index 10 is "115200"; the data-bit default below is "8" and the stop-bit default is
            // "1".
            comboBox_BaudRate.SelectedIndex = 10;
            comboBox_DataBit.Items.Add("8");
            comboBox_DataBit.Items.Add("7");
            comboBox_DataBit.Items.Add("6");
            comboBox_DataBit.Items.Add("5");
            comboBox_DataBit.SelectedIndex = 0;

            comboBox_StopBit.Items.Add("1");
            comboBox_StopBit.Items.Add("2");
            comboBox_StopBit.SelectedIndex = 0;
        }
        private void hexfileloadthread()
        {
            // The upload's true or false result is dropped here; outcomes reach the user only
            // through ShowLog and message boxes.
            YmodemUploadFile();
        }
        private void ShowLog(string str)
        {
            // Dispatcher.Invoke runs the append on the UI thread and blocks the caller until it is
            // done, so the upload thread can log safely.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.txb_section.AppendText(DateTime.Now.ToString("HH:mm:ss---") + str + "\r\n");
                txb_section.ScrollToEnd();
            }));
        }
        private void InitChart()
        {
            chart1.ChartAreas.Clear();
            ChartArea ca1 = new ChartArea("C1");
            chart1.ChartAreas.Add(ca1);

            chart1.Series.Clear();
            Series series = new Series("S1");
            series.ChartArea = "C1";
            chart1.Series.Add(series);

            // The Y axis is fixed at -50 to 50 and does not rescale to the readings.
            this.chart1.ChartAreas[0].AxisY.Minimum = -50;
            this.chart1.ChartAreas[0].AxisY.Maximum = 50;
            this.chart1.ChartAreas[0].AxisX.Interval = 5; this.chart1.ChartAreas[0].AxisX.MajorGrid.LineColor = System.Drawing.Color.Silver;
            this.chart1.ChartAreas[0].AxisY.MajorGrid.LineColor = System.Drawing.Color.Silver;

            this.chart1.Titles.Clear();
            this.chart1.Titles.Add("S01");
            this.chart1.Titles[0].Text = "心电图显示";
            this.chart1.Titles[0].ForeColor = System.Drawing.Color.Blue;
            this.chart1.Titles[0].Font = new System.Drawing.Font("Microsoft Sans Serif", 12);

            this.chart1.Series[0].Color = System.Drawing.Color.Red;
            this.chart1.Series[0].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            this.chart1.Series[0].Points.Clear();
        }
        void UpdateQueueValue()
        {
            // A closed port has nothing to read; the chart keeps the readings it has.
            if (!serialPort1.IsOpen)
            {
                return;
            }
            // Takes whatever is buffered now; bytes that arrive between this count and the
            // DiscardInBuffer call below are thrown away.
            byte[] btarr = new byte[serialPort1.BytesToRead];
            serialPort1.Read(btarr, 0, btarr.Length);
            serialPort1.DiscardInBuffer();
            string strRcv = null;

            strRcv += Encoding.Default.GetString(btarr);
            // Input without an '&' adds nothing. For "12&-3&", Split gives "12", "-3" and "",
            // which enqueue 12, -3 and 0, because a failed TryParse leaves result at 0.
            if (strRcv != null && strRcv.Contains("&"))
            {
                sensorMessage = strRcv.Split('&');
                for (int i = 0; i < sensorMessage.Length; i++)
                {
                    int result = 0;
                    if (sensorMessage[i] != null)
                    {
                        Int32.TryParse(sensorMessage[i], out result);
                        dataQueue.Enqueue(result);
                    }
                }
            }
            // Drops as many readings as the last split produced rather than cutting down to
            // exactly 100: with 98 queued and 5 new pieces the count is 103, and 5 are removed,
            // leaving 98.
            if (dataQueue.Count > 100)
            {
                for (int i = 0; i < sensorMessage.Length; i++)
                {
                    dataQueue.Dequeue();
                }
            }
        }
        private void button_CleanReceive_Click(object sender, RoutedEventArgs e)
        {
            // Despite the handler's name, this starts or stops the chart timer and clears nothing.
            if (readDataTimer.IsEnabled)
            {
                readDataTimer.Stop();
            }
            else
            {
                readDataTimer.Start();
            }

        }
        private void button_CleanSend_Click(object sender, RoutedEventArgs e)
        {
            // Clearing path also means a later file-mode send would no longer match the text box.
            path = null;
            textBox_Send.Text = null;
            if (serialPort1.IsOpen)
            {
                // Bytes still waiting to go out on the port are discarded.
                serialPort1.DiscardOutBuffer();
            }
            ShowLog("发送区已清空");
            button_Send.Content = "发送(S)";
        }

        public void timeCycle(object sender, EventArgs e)
        {
            UpdateQueueValue();
            // Each tick redraws the whole series from the queue, with X as the 1-based position,
            // so the oldest reading is at X = 1.
            chart1.Series[0].Points.Clear();
            for (int i = 0; i < dataQueue.Count; i++)
            {

                chart1.Series[0].Points.AddXY(i + 1, dataQueue.ElementAt<Double>(i));

            }
        }


        private void image_CleanSend_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            button_CleanSend_Click(sender, e);
        }

        private void image_CleanReceive_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            button_CleanReceive_Click(sender, e);
        }

        private void button_SelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                openFileDialog = new OpenFileDialog();
                openFileDialog.Title = "选择文件";
                openFileDialog.Filter = "BIN文件|*.bin";
                // ShowDialog returns a nullable bool; a cancel gives false, and path and sectors
                // keep their earlier values.
                if ((bool)openFileDialog.ShowDialog())
                {
                    path = openFileDialog.FileName;
                    textBox_Send.Text = path;
                    button_Send.Content = "发送文件";
                    fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                    // Rounded up: a 2500-byte file gives 3 sectors, a 2048-byte file 2.
                    sectors = ((int)fileStream.Length + blockSize - 1) / blockSize;
                    ShowLog("文件总字节数：" + fileStream.Length.ToString() + "\r\n文件名：" + Path.GetFileNameWithoutExtension(path) + Path.GetExtension(path) + "\r\n扇区数：" + sectors);
                }
            }
            catch (Exception ex)
            {
                // A file that cannot be opened is reported, and sending falls back to text.
                path = null;
                textBox_Send.Text = null;
                button_Send.Content = "发送(S)";
                MessageBox.Show("文件打开失败：" + ex.Message);
                return;

            }
            finally
            {
                // The stream only measured the file, so it is closed whether or not the dialog
                // succeeded; the upload reopens the file by path.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }
        private void button_Send_Click(object sender, RoutedEventArgs e)
        {

            // The button caption picks the mode: "发送文件" is set only by a successful file choice,
            // and every other caption sends text.
            if ("发送文件" == button_Send.Content.ToString())
            {
                // A file is sent only if the text box still holds exactly the chosen path; any
                // edit cancels the choice.
                if (path == textBox_Send.Text.Trim())
                {
                    if ((comboBox_BaudRate.Text.Trim().Length != 0) && comboBox_PortNumber.Text.Trim().Length != 0)
                    {
                        if (serialPort1.IsOpen)
                        {
                            button_Send.Content = "正在发送";
                            button_Send.IsEnabled = false;
                            ShowLog("开始发送");
                            // The upload blocks on serial reads with 10-second timeouts, so it
                            // runs off the UI thread; the finally in YmodemUploadFile enables the
                            // button again.
                            new Thread(hexfileloadthread) { IsBackground = true }.Start();
                        }
                        else
                        {
                            ShowLog("串口未打开");
                            MessageBox.Show("请打开串口");
                        }
                    }
                    else
                    {
                        ShowLog("串口未设置");
                        MessageBox.Show("未设置串口");
                    }
                }
                else
                {
                    path = null;
                    textBox_Send.Text = null;
                    button_Send.IsEnabled = true;
                    button_Send.Content = "发送(S)";
                    MessageBox.Show("文件已更改，请重新选择文件");
                }
            }
            else
            {

                if (serialPort1.IsOpen)
                {
                    try
                    {
                        // The typed text is encoded as GB2312 before it is written.
                        serialPort1.Encoding = Encoding.GetEncoding("GB2312");
                        string sendText = textBox_Send.Text;
                        serialPort1.Write(sendText);
                        ShowLog("发送成功:" + sendText);
                        textBox_Send.Text = null;
                        path = null;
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

        private void button_Port_Click(object sender, RoutedEventArgs e)
        {

            if ((comboBox_BaudRate.Text.Trim().Length != 0) && comboBox_PortNumber.Text.Trim().Length != 0)
            {
                if (serialPort1.IsOpen)
                {
                    button_Port.Content = "打开串口";
                    try
                    {
                        serialPort1.Close();
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("关闭异常");
                        // After a failed close the button already reads "打开串口", and a second close
                        // is attempted.
                        serialPort1.Close();

                    }
                }
                else
                {
                    try
                    {
                        serialPort1.PortName = comboBox_PortNumber.Text;
                        // Recorded for the watcher thread, which resets the page if this name
                        // stops being listed.
                        portName = comboBox_PortNumber.Text;
                        serialPort1.BaudRate = int.Parse(comboBox_BaudRate.Text);
                        serialPort1.DataBits = int.Parse(comboBox_DataBit.Text);
                        // Only 1 and 2 are offered, so no other stop-bit value reaches this
                        // switch.
                        switch (int.Parse(comboBox_StopBit.Text))
                        {
                            case 1:
                                serialPort1.StopBits = StopBits.One;
                                break;
                            case 2:
                                serialPort1.StopBits = StopBits.Two;
                                break;
                        }
                        // The handler is added again at each open, and its body is empty, so
                        // incoming data is read only by the chart timer and the upload thread.
                        serialPort1.DataReceived += Com_DataReceived;


                        serialPort1.Open();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("端口被占用" + ex);
                        // portName has already been set to the name that failed to open.
                        button_Port.Content = "打开串口";
                        serialPort1.Close();
                        return;
                    }
                    button_Port.Content = "关闭串口";
                }
            }
            else
            {
                MessageBox.Show("打开错误,未设置端口号或波特率");
            }
        }
        /// <summary>
        /// 十六进制字符串转字节数组
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        private byte[] HexStrTobyte(string hexString)
        {
            // Spaces are removed first; an odd length gets a trailing space so the last digit is
            // parsed alone: "ABC" becomes {0xAB, 0x0C}.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] byteArray = new byte[hexString.Length / 2];
            for (int i = 0; i < byteArray.Length; i++)
                byteArray[i] = Convert.ToByte(hexString.Substring(i * 2, 2).Trim(), 16);
            return byteArray;
        }
        /// <summary>
        /// Returns true only when the write completes; a closed port or a write error shows a
        /// message box and returns false.
        /// </summary>
        public bool SendData(byte[] data)
        {
            if (serialPort1.IsOpen == true)
            {
                try
                {
                    serialPort1.Write(data, 0, data.Length);
                    return true;
                }
                catch (Exception ex)
                {

                    MessageBox.Show(ex.Message, "发送失败");
                }
            }
            else
            {
                MessageBox.Show("串口未开启", "错误");
            }
            return false;
        }
        /// <summary>
        /// Runs one upload. It writes the trigger byte, waits for 'C', sends block 0 with the name
        /// and size, and expects ACK and then 'C'. It then sends numbered data blocks, each
        /// answered by ACK, then EOT and a final empty block 0 that must also be ACKed. Any
        /// unexpected reply returns false. The finally restores the send controls whether or not
        /// the upload succeeds.
        /// </summary>
        public bool YmodemUploadFile()
        {

            // Ones' complement of the block number, sent after it; 255 goes with block 0.
            int invertedPacketNumber = 255;
            byte[] data = new byte[blockSize];
            byte[] crc = new byte[2];
            packetNumber = 0;
            FileStream fs = null;
            ShowLog("开始烧录");
            DateTime dt1 = DateTime.Now;//开始传输时间
            byte[] status = new byte[1] { 0x31 };//1代表触发下位机传输   
            try
            {
                fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                try
                {
                    serialPort1.Write(status, 0, 1);
                }
                catch
                {
                    MessageBox.Show("请检查串口连接");
                    return false;
                }
                Thread.Sleep(100);
                ShowLog("等待串口响应...");
                // This 10-second timeout covers every later ReadByte and ReadTo, and an expiry
                // there reaches the TimeoutException handler below.
                serialPort1.ReadTimeout = 10000;
                try
                {
                    // ReadTo skips everything received before the first 'C'.
                    serialPort1.ReadTo("C");
                }
                catch
                {
                    MessageBox.Show("等待C响应超时");
                    return false;
                }
                ShowLog("正在发送带有文件名和文件大小的初始包 ...");
                //发送文件头
                sendYmodemInitialPacket(2, packetNumber, invertedPacketNumber, data, blockSize, path, fs, crc, 2);
                Thread.Sleep(500);
                // Read one byte at a time: ACK (6) first, then 'C' (67) asking for the data
                // blocks.
                if (serialPort1.ReadByte() != 6)//ACK 0x06
                {
                    MessageBox.Show("发送初始包失败,未收到ACK响应");
                    return false;
                }
                if (serialPort1.ReadByte() != 67)//C 
                {
                    MessageBox.Show("发送初始包失败，未收到C响应");
                    return false;
                }
                ShowLog("准备发送数据包...");

                int numBytesRead;
                do
                {
                    // A short read marks the last block. With 2500 bytes the reads are 1024, 1024
                    // and 452, so three blocks go out and the loop ends. With 2048 bytes the third
                    // read returns 0 and breaks before a block is sent.
                    numBytesRead = fs.Read(data, 0, blockSize);
                    if (numBytesRead == 0)
                    {
                        break;
                    }
                    if (numBytesRead < blockSize)       //由于不足1024B  所以将后面的数据内容置0
                    {
                        // The last partial block is padded with zeros to the full 1024 bytes,
                        // because the frame always carries blockSize bytes.
                        for (int i = numBytesRead; i < blockSize; i++)
                        {
                            data[i] = 0x00;
                        }
                    }

                    // Incremented before sending, so the first data block is numbered 1.
                    packetNumber++;
                    new Thread(() =>
                    {
                        this.progressBar.Dispatcher.Invoke(
                 new Action(delegate
                 {
                     // The lambda reads the packetNumber field when it runs, which may already be
                     // later; block 2 of 3 shows about 66.7.
                     this.progressBar.Value = (float)packetNumber / sectors * 100;
                 }));
                    }) { IsBackground = true }.Start();
                    Console.WriteLine(packetNumber);

                    // The block number is sent as a byte, so it wraps: block 257 goes out as 1
                    // with inverted 254.
                    invertedPacketNumber = 255 - (packetNumber % 256);
                    //进行crc16位校验,结果是两位
                    Crc16Ccitt crc16Ccitt = new Crc16Ccitt(InitialCrcValue.Zeros);
                    // The CRC covers all 1024 bytes, padding included.
                    crc = crc16Ccitt.ComputeChecksumBytes(data);
                    sendYmodemPacket(2, packetNumber, invertedPacketNumber, data, blockSize, crc, 2);
                    ShowLog("扇区" + packetNumber.ToString() + "传输成功");
                    // Any reply other than ACK ends the upload; the block is not sent again.
                    if (serialPort1.ReadByte() != 6)
                    {
                        MessageBox.Show("发送数据包失败");
                        return false;
                    }


                } while (numBytesRead == blockSize);
                // EOT (4) marks the end of data. A receiver that answers it with NAK (21) gets a
                // second EOT, and its ACK and 'C' are read before the closing block.
                serialPort1.Write(new byte[1] { 4 }, 0, 1);
                if (serialPort1.ReadByte() == 21)
                {
                    serialPort1.Write(new byte[1] { 4 }, 0, 1);
                    serialPort1.ReadTo("C");
                }

                // The closing block reuses number 0 with all-zero data.
                packetNumber = 0;
                invertedPacketNumber = 255;
                data = new byte[blockSize];
                crc = new byte[2];

                ShowLog("正在发送尾包...");
                sendYmodemClosingPacket(2, packetNumber, invertedPacketNumber, data, blockSize, crc, 2);
                if (serialPort1.ReadByte() != 6)
                {
                    Console.WriteLine("传输失败");
                    ShowLog("传输失败");
                    return false;
                }

            }
            catch (TimeoutException)
            {
                ShowLog("串口响应超时");
                return false;
            }
            catch (Exception ex)
            {
                ShowLog("发送失败" + ex);
                return false;
            }
            finally
            {
                // Runs on every exit from the try above, including its early false returns and a
                // failed trigger write, so the file is closed and the send button restored.
                if (fs != null)
                {
                    fs.Close();
                }
                // The UI changes go through the dispatchers from a new thread, leaving the upload
                // thread free to finish.
                new Thread(() =>
                {
                    this.button_Send.Dispatcher.Invoke(
             new Action(delegate
             {
                 this.button_Send.Content = "发送(S)";
                 this.button_Send.IsEnabled = true;
             }));
                    this.textBox_Send.Dispatcher.Invoke(
             new Action(delegate
             {
                 this.textBox_Send.Text = null;
             }));
                }) { IsBackground = true }.Start();
            }
            // Reached only when the try finishes without returning false.
            packetNumber = sectors;
            Console.WriteLine("下载成功");
            TimeSpan span = DateTime.Now - dt1; //传输结束时间
            ShowLog("烧录成功，耗时:" + span.ToString());

            return true;
        }
        /// <summary>
        /// Block 0 holds the file name, a zero byte, the size in decimal digits, another zero byte,
        /// and zeros up to 1024. For "fw.bin" of 2500 bytes, indexes 0–5 hold the name, 6 is zero,
        /// 7–10 hold "2500", and zeros start at 11. Each name character is cast to a byte, keeping
        /// only its low 8 bits.
        /// </summary>
        private void sendYmodemInitialPacket(byte STX, int packetNumber, int invertedPacketNumber, byte[] data, int dataSize, string path, FileStream fileStream, byte[] CRC, int crcSize)
        {
            string fileName = Path.GetFileName(path);
            string fileSize = fileStream.Length.ToString();
            int i;
            for (i = 0; i < fileName.Length && fileName[i] != 0; i++)
                data[i] = (byte)fileName[i];
            data[i] = 0x00;
            int j;
            for (j = 0; j < fileSize.Length && fileSize[j] != 0; j++)
                data[i + 1 + j] = (byte)fileSize[j];
            data[i + 1 + j] = 0x00;
            for (int k = i + 1 + j + 1; k < dataSize; k++)
            {
                data[k] = 0x00;
            }
            Crc16Ccitt crc16Ccitt = new Crc16Ccitt(InitialCrcValue.Zeros);
            // The CRC is computed from the filled block, replacing the argument rather than
            // writing into the caller's array.
            CRC = crc16Ccitt.ComputeChecksumBytes(data);
            sendYmodemPacket(STX, packetNumber, invertedPacketNumber, data, dataSize, CRC, crcSize);
        }
        private void sendYmodemClosingPacket(byte STX, int packetNumber, int invertedPacketNumber, byte[] data, int dataSize, byte[] CRC, int crcSize)
        {
            //进行crc16位校验,结果是两位
            Crc16Ccitt crc16Ccitt = new Crc16Ccitt(InitialCrcValue.Zeros);
            // The CRC is computed from the data passed in, which the caller has just reset to
            // zeros.
            CRC = crc16Ccitt.ComputeChecksumBytes(data);
            sendYmodemPacket(STX, packetNumber, invertedPacketNumber, data, dataSize, CRC, crcSize);
        }
        /// <summary>
        /// Writes one frame in five writes: STX, block number, inverted number, dataSize data bytes
        /// and crcSize CRC bytes, which is 1029 bytes for a 1024-byte block.
        /// </summary>
        private void sendYmodemPacket(byte STX, int packetNumber, int invertedPacketNumber, byte[] data, int dataSize, byte[] CRC, int crcSize)
        {
            serialPort1.Write(new byte[1] { STX }, 0, 1);//0x01代表128字节 0x02代表1024字节
            serialPort1.Write(new byte[1] { (byte)(packetNumber) }, 0, 1);
            serialPort1.Write(new byte[1] { (byte)(invertedPacketNumber) }, 0, 1);
            serialPort1.Write(data, 0, dataSize);
            serialPort1.Write(CRC, 0, crcSize);
        }

        /// <summary>
        /// Empty body: attaching it has no effect, and reading is done by the timer and the upload
        /// thread.
        /// </summary>
        private void Com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {

        }
    }
}
