/*
 * A console tester that runs either as a message sender or as a receiver over the CSS library.
 * Main creates one instance and calls initialize. Given one command-line argument, parseParameter
 * splits it into fields, parseConfig loads the XML test settings into fields, and loadConfig feeds
 * the library configuration. A sender then loops in startSender, sending a templated message until
 * a count or a number of minutes is reached, writes a result line and exits. A receiver subscribes
 * through CSSReceiverEvent, which queues each message in recvQueue; RecvThreadFun drains that
 * queue on its own thread under the same lock, using Monitor wait and pulse.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace CSSReceiverTester
{
	using CyteDex.PeakPerformance.CSS;
	using System.Threading;

	class CSSConsoleTester : ICSSEvent
	{		
		/// <summary>
		/// The single instance built by Main; the static entry point reaches all state through it.
		/// </summary>
		static CSSConsoleTester cssConsoleTester = null;
		CSSSender cssSender = null;
		CSSReceiver cssReceiver = null;
				
		/// <summary>
		/// Stays "SENDER" when no argument is given, so initialize then takes the sender path with
		/// field defaults.
		/// </summary>
		string myType = "SENDER";
		string sendMessage = "";
		string receiverSubject = "";
		string targetSubject = "";
		bool isLoopTest = false;

        /// <summary>
        /// True sends without waiting; false uses sendWait with m_sendTimeOut. parseConfig sets it
        /// false only for senderType "SENDWAIT".
        /// </summary>
        bool m_isSend = false;
        int m_sendTimeOut = 0;
		/// <summary>
		/// Read as a number of sends when isCount is true, and as a number of minutes otherwise.
		/// </summary>
		long sendCount  = 0;
		int m_sendInterval = 1000;
		
		/// <summary>
		/// Defaults to the first address that DNS resolves for the local host name.
		/// </summary>
		string daemonAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();
		int daemonPort = 10000;

		string appName = "";
		int appId = 0;
		int senderId = 0;
		string eqpID = "";

		string testerMode = "";

		Thread dispThread = null;
		/// <summary>
		/// Shared by CSSReceiverEvent, which adds messages from library callbacks, and
		/// RecvThreadFun, which removes them. Every access is inside lock(recvQueue).
		/// </summary>
		System.Collections.Queue recvQueue = new System.Collections.Queue();
		CSSReceiverEvent cssRecvEvent = null;
		/// <summary>
		/// Folder of the executable without a trailing separator, set in initialize before
		/// parseParameter reads it.
		/// </summary>
		string startPath = ""; 

		bool isCount = true;
		/// <summary>
		/// 애플리케이션의 주 진입점입니다.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Any exception from construction or initialize, including bad argument fields, is
			// printed with its stack trace. The program then waits for Enter and exits with -1.
			try
			{
				cssConsoleTester     = new CSSConsoleTester();

				// CSS Configuration Setting
				cssConsoleTester.initialize(args);
			}
			catch(Exception e)
			{
				Console.WriteLine(e.Message + "\n" + e.StackTrace);
				Console.ReadLine();
				System.Environment.Exit(-1);
			}
		}

		/// <summary>
		/// Runs only when the garbage collector finalizes the instance, and closes whichever
		/// endpoint is still open.
		/// </summary>
		~CSSConsoleTester()
		{
			if (cssSender != null)
			{
				cssSender.close();
				cssSender = null;
			}

			if (cssReceiver != null)
			{
				cssReceiver.close();			
				cssReceiver = null;
			}
		}

		private void getDaemonAddress()
		{
			Console.WriteLine("Input Daemon Address [Default: localhost] :");
			daemonAddress = Console.ReadLine();

			// Empty input or "localhost" in any case is replaced by the first local DNS address.
			if (daemonAddress  == "" || "LOCALHOST" == daemonAddress.ToUpper())
			{
				daemonAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();
			}
		}

		private void getDaemonPort()
		{
			Console.WriteLine("Input Daemon port [Default : 10000]:");

			try
			{
				// Empty or non-numeric input throws in int.Parse and falls back to 10000 in the
				// catch.
				daemonPort  = int.Parse(Console.ReadLine());
			}
			catch
			{
				daemonPort = 10000;
			}
		}
		
		private void getReceiverSubject()
		{
			Console.WriteLine("Input Receiver Subject :");
			receiverSubject = Console.ReadLine();
		}

		private void setReceiverSubject(string p_subject)
		{
			receiverSubject = p_subject;
		}
		
		private void getInterval()
		{
			Console.WriteLine("Input Loop Test Interval [Default : 1000]:");
			
			try
			{
				m_sendInterval = int.Parse(Console.ReadLine());
			}
			catch
			{
				m_sendInterval = 1000;
			}
		}	

		private void getIsLoopTest()
		{
			Console.WriteLine("Input Loop Test [Default : false]:");
			
			try
			{
				// bool.Parse accepts "true" or "false" in any case; any other input leaves loop
				// testing off.
				isLoopTest = bool.Parse(Console.ReadLine());
			}
			catch
			{
				isLoopTest = false;
			}
		}	 

		private void getSendMessage()
		{
			Console.WriteLine("Input SendMessage :");
			sendMessage = Console.ReadLine();
		}

		private void getTargetSubject()
		{
			Console.WriteLine("Input Target Subject :");
			targetSubject = Console.ReadLine();
		}

		private void receiverProcess(bool isInitialized)
		{
			// Opens a subscription only once; a later call while cssReceiver is set does nothing.
			if (cssReceiver == null)
			{
				try
				{
					// The event object shares recvQueue, so library callbacks land where the
					// dispatch thread reads them.
					cssRecvEvent = new CSSReceiverEvent(recvQueue);
					cssReceiver  = new CSSReceiver();
					cssReceiver.init();
					cssReceiver.open(receiverSubject, cssRecvEvent);

					Console.WriteLine("Receiver is Starting.");
					Console.WriteLine("Receiver Subject : " + receiverSubject);

					// The dispatch thread is started once and keeps running even if the receiver
					// is reset.
					if (dispThread == null) 						
					{
						dispThread = new Thread(new ThreadStart(RecvThreadFun));
						dispThread.Start();
					}
				}
				catch (CSSException cssException)
				{
					Console.WriteLine(cssException.Message);
					// Clearing both fields after a library error lets a later call try to open
					// again; other exceptions leave them as assigned.
					cssRecvEvent = null;
					cssReceiver  = null;
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
				}
			}
		}
		
		/// <summary>
		/// Builds a new sender on each call. When isInitialized is false it prompts for settings
		/// first, and it asks for interval and message only if a loop test is chosen. The sender is
		/// initialized, then opened.
		/// </summary>
		private void SenderProcess(bool isInitialized)
		{
			cssSender = new CSSSender();

			if (! isInitialized)
			{
				getDaemonAddress();
				getDaemonPort();					
				getTargetSubject();
				getIsLoopTest();
					
				if (isLoopTest)
				{
					getInterval();  
					getSendMessage();
				}
			}

			Console.WriteLine("Sender is Starting");
			
			cssSender.init();
			cssSender.open();
		}

		private void getMyType()
		{
			Console.WriteLine("Input Type [SENDER/RECEIVER] :");
			// The reply is upper-cased, so "receiver" is accepted; any value other than the two
			// types exits the program.
			myType = Console.ReadLine().ToUpper();

			if ("SENDER" != myType.ToUpper() && "RECEIVER" != myType.ToUpper())
			{
				Console.WriteLine("Input type is incorrect");
				Console.ReadLine();
				System.Environment.Exit(-1);
			}
		}

		private void parseParameter(string[] args)
		{
			string configPath;

			if (args.Length == 1)
			{
				if (args.Length == 1)
				{
					// Expects five comma-separated fields. For "sender,test.xml,3,7,EQP" this
					// gives type "SENDER", config startPath plus "test.xml", appId 3, senderId 7
					// and eqpID "EQP07". Fewer fields throw, and Main reports the exception.
					string[] buffer = args[0].Split(',');

					myType		= buffer[0].ToUpper();

					// Relative message-file paths in parseConfig are then resolved against the
					// executable folder.
					Environment.CurrentDirectory = startPath;

					if(Path.IsPathRooted(buffer[1]))
						configPath = buffer[1];
					else
					{
						configPath = startPath + Path.DirectorySeparatorChar + buffer[1];
						displayConsole("Config File: " + configPath);
					}

                    appId    = Int32.Parse(buffer[2]);
					senderId = Int32.Parse(buffer[3]);                    
					// The "00" format pads the sender id to two digits: 7 becomes "07", while 123
					// stays "123".
					eqpID    = buffer[4] + senderId.ToString("00");

					if (File.Exists(configPath))
					{
						parseConfig(configPath);
					}
					else
					{
						displayConsole("The configuration file does not exist.");
						Console.ReadLine();
						Environment.Exit(-1);
					}
				}
				else
				{
					displayConsole("Parameter is incorrect");
					Console.ReadLine();
					Environment.Exit(-1);
				}
			}
			else
			{
				displayConsole("Parameter is incorrect");
				Console.ReadLine();
				Environment.Exit(-1);
			}
		}

		/// <summary>
		/// Reads attributes of the application, tester, condition and message elements under the
		/// root. A missing element or attribute throws, and Main reports the exception.
		/// </summary>
		public void parseConfig(string p_config)
		{			
			if(p_config != null)
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, loading does not fetch external DTDs or entities.
				doc.XmlResolver = null;
				doc.Load(p_config);

				XmlNode root   = doc.DocumentElement;

				appName 		  = root["application"].Attributes["name"].Value;
				testerMode		= root["tester"].Attributes["mode"].Value;

				string testerType	= root["tester"].Attributes["testerType"].Value.ToUpper();
				string senderType	= root["tester"].Attributes["senderType"].Value.ToUpper();
				// Any senderType other than SENDWAIT, including an empty one, selects a plain
				// send.
				if (senderType.Equals("SENDWAIT")) m_isSend = false;
                else m_isSend = true;

				// timeOut must parse as an integer even when no waiting send is used.
				m_sendTimeOut	= int.Parse(root["tester"].Attributes["timeOut"].Value);
				string condition	= root["condition"].Attributes["conditionType"].Value.ToUpper();
				string setMsgType = root["message"].Attributes["msgType"].Value.ToUpper();
				string msgFileName = "";
				
				// Send Message Setting When Sender
				if(setMsgType.Equals("TEXT"))
				{
					sendMessage = root["message"].Attributes["msg"].Value;
				}
				else if (setMsgType.Equals("FILE"))
				{
					string buffer = root["message"].Attributes["msg"].Value;
					
					if(Path.IsPathRooted(buffer))
						msgFileName = buffer;
					else
					{
						msgFileName = Environment.CurrentDirectory + Path.DirectorySeparatorChar + buffer;						
					}

					if (File.Exists(msgFileName))
					{
						StreamReader textStream = File.OpenText(buffer);
						string msg = textStream.ReadToEnd();
						// Every "[EQID]" in the message file becomes the equipment id built from
						// the argument.
						sendMessage = msg.Replace("[EQID]", eqpID);
						textStream.Close();
					}
					else
					{
						Console.WriteLine("The message file does not exist.");
						Console.ReadLine();
						Environment.Exit(-1);
					}
				}
				
				// testerType from the file decides which subject fields are filled, independently
				// of the type given in the argument.
				switch(testerType)
				{
					case "RECEIVER" : 
						string buf = root["tester"].Attributes["mySubject"].Value;
						// For example, "EQP.[SUBJECT]" with eqpID "EQP07" yields "EQP.EQP07".
						receiverSubject = buf.Replace("[SUBJECT]", eqpID);
						isLoopTest = true;
						break;

					case "SENDER" : 

						// A condition other than COUNT or DURATION leaves isCount as it was, true
						// by default.
						if(condition.Equals("COUNT"))
							isCount = true;
						else if(condition.Equals("DURATION"))
							isCount = false;

						targetSubject = root["tester"].Attributes["subject"].Value;
						m_sendInterval= int.Parse(root["condition"].Attributes["interval"].Value);
                        sendCount     = Int64.Parse(root["condition"].Attributes["upto"].Value);
						isLoopTest    = true;

						Console.WriteLine("Target Subject\t: " + targetSubject);
						Console.WriteLine("Send Message File\t: " + msgFileName);
						break;
				}				
			}
		}

		/// <summary>
		/// Prints the message with its origin and destination. For a synchronous message it replies
		/// through cssReceiver with a fixed body.
		/// </summary>
		public void onMessage(CSSMessage cssMessage)
		{
			Console.WriteLine(String.Format("[{0}] : {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"), cssMessage.GetStringBody()));
			Console.WriteLine(String.Format("[{0}] : Origin Name : {1} / Origin IP Address : {2} / Dest Name : {3} / Message : {4}", 
				DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"), 
				cssMessage.OriginName(),
				cssMessage.OriginIPAddress(),
				cssMessage.DestName(),				
				cssMessage.GetStringBody()));

			// 동기식 사용자는 무조건 응답처리 
			if (cssMessage.Sync())
			{
				cssMessage.SetBody("OK I Received");
                cssReceiver.reply(cssMessage);
			}
		}

		/// <summary>
		/// Only "Y" or "y" returns true.
		/// </summary>
		private bool defaultConfig()
		{
			Console.WriteLine("Do you want to initialize default Configuration (Y/N)?");
			string buffer = Console.ReadLine();

			if(buffer.ToUpper() == "Y")
				return true;
			else
				return false;
		}

		public void initialize(string[] args)
		{
			// Without arguments, no configuration is read and the field defaults drive the run.
			if(args != null && args.Length > 0)
			{
				startPath = Application.ExecutablePath;
				// This strips the executable file name. startPath ends without a directory
				// separator, so callers append one.
				startPath = startPath.Substring(0, startPath.LastIndexOf(Path.DirectorySeparatorChar));
				Console.WriteLine("Environment CurrentDirectory: " + startPath);
				// Parse Parameter
				parseParameter(args);
				// Library configuration is loaded after argument parsing and before any sender or
				// receiver is created.
				loadConfig();
			}
			
			if(myType == "SENDER")
			{
				// SenderProcess must come first, because startSender uses the cssSender it opens.
				SenderProcess(true);
				startSender();
			}
			else if(myType == "RECEIVER")
			{
				receiverProcess(true);
			}
		}
		
		private void startSender()
		{
			// Runs until the count or duration limit is reached, writes an optional result file,
			// then ends the process.
			long loopCount = 0;
			long stime=0;
			long etime=0;
			bool first = true;
			string stimestr = "";
			string etimestr = "";
			string sendTimeStr = "";

			// Long messages show only their length, to keep the console readable.
			if (sendMessage.Length < 1000)
				Console.WriteLine("Send Message: " + sendMessage);
			else
				Console.WriteLine("Message Length: " + sendMessage.Length);

            while(true)
            {
                loopCount ++;
                sendTimeStr = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                // "[TIME]" becomes the send time to the millisecond and "[TID]" the 1-based pass
                // number. On the third pass, "id=[TID]" becomes "id=3".
                string tmpStr = sendMessage.Replace("[TIME]", sendTimeStr);
                string tmpStrEx = tmpStr.Replace("[TID]", loopCount.ToString());
				if(m_isSend) cssSender.send(targetSubject, tmpStrEx); 
				else {
					CSSMessage reply = cssSender.sendWait(targetSubject, tmpStrEx, m_sendTimeOut);
					// A reply whose body is "TIMEOUT" in any case is printed; other replies are
					// ignored.
					if(reply.GetStringBody().ToUpper().Equals("TIMEOUT")) displayConsole(reply.GetStringBody());
				}

				if(first)
				{
					// The start time is parsed back from the first send's timestamp string, so it
					// has millisecond precision.
					stime = DateTime.Parse(sendTimeStr).Ticks;
					stimestr   = sendTimeStr;
					first = false;
				}
				
				// for count
				if(isCount)
				{
					// The check follows the send, so upto 5 gives exactly five sends and upto 0
					// still gives one.
					if(loopCount >= sendCount)
					{
						etimestr = sendTimeStr;
						break;
					}
				}
				else // time
				{
					etime = DateTime.Now.Ticks;
					TimeSpan duration = new TimeSpan(etime-stime);
					// Elapsed time is measured from the first send. With upto 2, the loop stops on
					// the first pass after 120000 ms, and that pass's send has already happened.
					if(duration.TotalMilliseconds > sendCount*60*1000)
					{
						etimestr = sendTimeStr;
						break;
					}
				}
				
				// for debug
				if(testerMode.Equals("TRACE"))
				{
					// In TRACE mode, progress is printed every 100 sends.
					if ((loopCount % 100) == 0) 
						displayConsole("Send Count : " + loopCount);
				}
				// The pause follows every send except the last, because the limit checks break out
				// first.
				System.Threading.Thread.Sleep(m_sendInterval);				
			}

			// For Result File
			if (appName.Length > 0)
			{
				string resultFile = @"C:\LogDir\ConsoleTester\";
				
				if(!Directory.Exists(resultFile))
				{					
					Directory.CreateDirectory(resultFile);
				}
				
				// The file name joins the current time, application name, appId, eqpID and the
				// number of sends.
				resultFile = resultFile + DateTime.Now.ToString("yyyyMMdd_HHmm") + "_" + appName + "_" + appId + "_" + eqpID + "_" + loopCount + ".txt";
				StreamWriter wstream = File.CreateText(resultFile);
				
				double dur = getDuration(stimestr, etimestr);

				wstream.WriteLine("DATE TIME,START TIME,END TIME,DURATION(MIN),APP,EQP,TOTAL,SEND");
				wstream.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "," 
					+ stimestr + "," 
					+ etimestr + "," 
					+ Math.Round(dur/1000/60,1) + "," 
					+ appName + "," 
					+ eqpID + "," 
					+ loopCount);

				wstream.Close();
			}

			isLoopTest = false;
			// Waits ten seconds before closing the sender and ending the process.
			System.Threading.Thread.Sleep(10000);
			CloseSender();
			System.Environment.Exit(-1);

		}
				
		/// <summary>
		/// Close errors are ignored. The field is cleared, so the finalizer does not close the
		/// sender again.
		/// </summary>
		private void CloseSender()
		{
			try
			{
				if (cssSender != null)
				{
					cssSender.close();
					cssSender = null;
				}
			}
			catch
			{
			}
		}

		private void loadConfig()
		{		
			try
			{
				// The CSS configuration file is read from the executable folder. A failure to read
				// or parse it is printed, and the program goes on.
				StreamReader sr = new StreamReader(Application.StartupPath + Path.DirectorySeparatorChar + "cssConfiguration.cfg");
				string config = sr.ReadToEnd();
				sr.Close();
	
				// Config Parse
				CSSConfiguration cssConfiguration = CSSConfiguration.getInstance();
				cssConfiguration.parse(config);
			}
			catch (Exception e)
			{
				displayConsole("The CSS configuration file cannot be loaded: " + e.Message);
			}
		}

		private double getDuration(string firstTime, string secondTime)
		{
			// Both timestamps are parsed back to DateTime, and their difference is returned in
			// milliseconds.
			return (DateTime.Parse(secondTime.Trim()) - DateTime.Parse(firstTime.Trim())).TotalMilliseconds;
		}
		
		private void RecvThreadFun()
		{
            CSSMessage cssMessage = null;
			
            Console.WriteLine();
            // Any exception that escapes the inner handler ends the dispatch thread silently.
            try
            {
                while(true)
                {
                    // Each message is handled while the lock is held, so CSSReceiverEvent blocks
                    // on the lock until the handling finishes.
                    lock(recvQueue)
                    {
                        try
                        {
                            if(recvQueue.Count > 0)
                            {    
                                cssMessage = (CSSMessage)recvQueue.Dequeue();
                                                            
                                if (testerMode == "TRACE") 
                                    displayConsole("Received: " + cssMessage.GetStringBody());
                                if(cssMessage.Sync())
                                {
                                    // A synchronous sender gets the receiver subject followed by "
                                    // Reply." as its answer.
                                    cssMessage.SetBody(receiverSubject + " Reply.");
                                    cssReceiver.reply(cssMessage);
                                    if (testerMode == "TRACE")
                                        displayConsole("Reply: " + cssMessage.GetStringBody());
                                }
                            }
                            else
                            {
                                // Releases the lock for up to 100 ms, or less if CSSReceiverEvent
                                // pulses after adding a message.
                                Monitor.Wait(recvQueue, 100); // 0.1 second
                            }
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                // After a failure, the same message is answered with "ERROR" so
                                // that a waiting sender gets a reply.
                                cssMessage.SetBody("ERROR");
                                cssReceiver.reply(cssMessage);
                            }
                            catch (Exception replyException)
                            {
                                // A failed error reply is printed; the thread goes on.
                                Console.WriteLine(replyException.Message);
                            }
                            // A short pause before the loop continues, while still inside the
                            // lock.
                            System.Threading.Thread.Sleep(100);
                            Console.WriteLine(e.Message);
                        }
                    }
                }      
            }
            catch
            {
            }
		}
		
		private string ParseXmlMsg(string receivedMsg)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(receivedMsg);
				XmlNode header  = doc.DocumentElement["header"];

				string eqpid = header["eqpid"].InnerText;
				string recipeid = header["recipeid"].InnerText;
				recipeid = recipeid.Replace(".", "_");
				recipeid = recipeid.Replace(@"/", "_").Replace(@"|", "_");
				string stream = header["stream"].InnerText;
				string function = header["function"].InnerText;
				
				return string.Format("{0}{1}{2}{3}", eqpid, recipeid, stream, function);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return "";
			}
		}
		
		private string SendReplyMsg(string rcvHeader, string replyData)
		{
			string file = @"C:\EQP_LOG\";
			file = file + rcvHeader + ".txt";

			string rcvRaw = FileToStr(file);
			return MakeToReplyMsg(rcvRaw, replyData);
		}

		private string MakeToReplyMsg(string pstr_RawData, string pstr_ReplyData)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(pstr_ReplyData);
			XmlNode header  = doc.DocumentElement["header"];

			string method = header["method"].InnerText;
			string eqpid = header["eqpid"].InnerText;
			string recipeid = header["recipeid"].InnerText;
			string stream = header["stream"].InnerText;
			string function = header["function"].InnerText;

			StringBuilder makesb = new StringBuilder();
					
			makesb.Append("<msg>\r\n");
			makesb.Append("\t<command>REPLY</command>\r\n");
			makesb.Append("\t<header>\r\n");
			makesb.Append("\t\t<method>" + method + "</method>\r\n");
			makesb.Append("\t\t<eqpid>" + eqpid + "</eqpid>\r\n");
			makesb.Append("\t\t<recipeid>" + recipeid + "</recipeid>\r\n");
			makesb.Append("\t\t<stream>" + stream + "</stream>\r\n");
			makesb.Append("\t\t<function>" + function + "</function>\r\n");
			makesb.Append("\t\t<tid>1</tid>\r\n");
			makesb.Append("\t</header>\r\n");
			makesb.Append("\t<body>" + pstr_RawData + "</body>\r\n");
			makesb.Append("</msg>");

			return makesb.ToString();
		}		

		private string FileToStr( string cFileName)
		{
			try 
			{
				StreamReader textStream = File.OpenText(cFileName);
				string returnValue = textStream.ReadToEnd();
				textStream.Close();		
				return returnValue;
			} 
			catch 
			{
				return "";
			}
		}

		private void displayConsole(string p_message)
		{
			// Prefixes each console line with a millisecond timestamp and a tab.
			Console.WriteLine(string.Format("{0}\t{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), p_message));
		}
	}
	
	/// <summary>
	/// Adapts library callbacks to the shared queue: each message is added under the queue lock,
	/// and the waiting dispatch thread is woken.
	/// </summary>
	public class CSSReceiverEvent : ICSSEvent
	{
		System.Collections.Queue recvQueue = null;
		public CSSReceiverEvent(System.Collections.Queue p_recvQueue)
		{
			recvQueue = p_recvQueue;
		}

		public void onMessage(CSSMessage cssMessage)
		{
			lock(recvQueue)
			{
				try
				{
					recvQueue.Enqueue(cssMessage);
					// PulseAll wakes RecvThreadFun from its timed wait, so it does not wait for
					// the 100 ms timeout.
					Monitor.PulseAll(recvQueue);
				}
				catch
				{
				}
			}
		}
	}
}
