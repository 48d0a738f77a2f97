/*
 * Tails an MQTT topic into a log tab by forwarding each received message payload to the tab as a
 * numbered line through OnPrintLine. Open builds an MQTTnet client and options from the tab's MQTT
 * settings. It starts the connect, keeps the UI message loop running until the client connects or
 * 10 seconds pass, then subscribes and attaches the message handler. Stop clears _mContinue before
 * disconnecting, so the disconnect handler stays quiet and run's final wait loop ends. The message
 * handler and run both number lines by incrementing the shared _mLineCount.
 */
using MQTTnet;
using MQTTnet.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using TailExpert.Properties;

namespace TailExpert
{
	public class MQttTail : TailEngine
	{
		/// <summary>
		/// Starts at count 0 with a maximum of 1, so run blocks at WaitOne until some other code
		/// releases it.
		/// </summary>
		private Semaphore _sema = new Semaphore(0, 1);
		private string mTopic = string.Empty;
		/// <summary>
		/// Buffer for the message handler: it adds one entry keyed by the next line number, prints
		/// the list, then clears it.
		/// </summary>
		private List<KeyValuePair<string, string>> mMqttLogMessages = new List<KeyValuePair<string, string>>();

		private MqttFactory _mFactory;
		private MqttClientOptions _mOptions;
		private IMqttClient _mClient;
		private List<string> _mMQttLog;
		public Preferences.MQttSettings mMqttSettings { get; set; }

		/// <summary>
		/// Sleep interval in milliseconds for run's final loop that waits for _mContinue to drop.
		/// </summary>
		private int _mMqttSampleTime { get; set; }
		/// <summary>
		/// run flushes a batch once it holds more than this many lines.
		/// </summary>
		private int _mMqttLinesThreshold { get; set; }
		/// <summary>
		/// Age in milliseconds after which run flushes a non-empty batch even below the line
		/// threshold.
		/// </summary>
		private int _mMqttTimeThreshold { get; set; }

		/// <summary>
		/// Each of these overrides only passes through to the base implementation.
		/// </summary>
		protected override void OnLoadFinished(ExtendedTabPage tab)
		{
			base.OnLoadFinished(tab);
		}

		protected override void OnPrintStatusLine(PrintStatusLineEventArgs printStatusLineEventArgs)
		{
			base.OnPrintStatusLine(printStatusLineEventArgs);
		}

		protected override void OnTrayIconUpdate(TrayIconUpdateEventArgs trayIconUpdateEventArgs)
		{
			base.OnTrayIconUpdate(trayIconUpdateEventArgs);
		}

		protected override void OnUpdateProgress(ProgressUpdateEventArgs progressUpdateEventArgs)
		{
			base.OnUpdateProgress(progressUpdateEventArgs);
		}

		protected override void OnPrintLine(PrintLineEventArgs printLineEventArgs)
		{
			base.OnPrintLine(printLineEventArgs);
		}

		protected override void OnCloseTab(CloseTabEventArgs closeTabEventArgs)
		{
			base.OnCloseTab(closeTabEventArgs);
		}

		protected override void OnFireGuard(FireGuardEventArgs fireGuardEventArgs)
		{
			base.OnFireGuard(fireGuardEventArgs);
		}

		public MQttTail(ExtendedTabPage parent) : base(parent)
		{
			log.Info(">>ENTER<< MqttLog()");

			// The parent is kept in _mParent as well as being passed to the base constructor.
			_mParent = parent;

			log.Info(">>EXIT << MqttLog()");
		}

		public override void Stop()
		{
			try
			{
				// The tab is closed: leave the broker.
				this._mContinue = false;
				// The disconnect task is not awaited, so Stop carries on while the client is still
				// disconnecting.
				this._mClient?.DisconnectAsync();

				_mStreamReceiveTimeOutTimer.Stop();
				_mStreamReceiveTimeOutTimer.Enabled = false;

				this._Pauzed = true;

				DateTime now = DateTime.Now;

				// Polls Running for at most 3 seconds, yielding the thread each pass with
				// Sleep(0); if run is still going after that, Stop continues anyway.
				while (Running)
				{
					if (DateTime.Now - now > new TimeSpan(0, 0, 3))
					{
						break;
					}

					System.Threading.Thread.Sleep(0);
				}

				// Update the progress bar
				Parent._mLogPanel._mProgress = 100;
				ProgressUpdateEventArgs progressUpdateEventArgs = new ProgressUpdateEventArgs(Parent, Parent._mLogPanel._mProgress);
				OnUpdateProgress(progressUpdateEventArgs);
			}
			catch (Exception ex)
			{
				log.Error("Exception: " + ex.Message.TrimEnd('\r', '\n'));
			}
		}

		/// <summary>
		/// UpdateTailSettings()
		/// </summary>
		/// <param name="preferences"></param>
		public override void UpdateTailSettings(Preferences preferences)
		{
			log.Info(">>ENTER<< UpdateTailSettings()");

			// Copies the same five values that Open reads; if there are no global settings,
			// nothing changes.
			if (preferences.mGlobalSettings != null)
			{
				this._mMqttLinesThreshold = preferences.mGlobalSettings.mEventLineThreshold;
				this._mMqttTimeThreshold = preferences.mGlobalSettings.mEventTimeThreshold;
				this._mMqttSampleTime = preferences.mGlobalSettings.mEventSampleTime;
				this._mNumScrollLines = preferences.mGlobalSettings.mNumScrollLines;
				this._mCharsPerLine = preferences.mGlobalSettings.mMaxLineLength;
			}

			log.Info("<<EXIT >> UpdateTailSettings()");
		}

		/// <summary>
		/// Being async void, the caller cannot await it; Open detects success only by polling
		/// IsConnected. Connect failures are logged and shown on the tab's status line.
		/// </summary>
		public async void ConnectAsync(MqttClientOptions options, CancellationToken t)
		{
			try
			{
				await this._mClient.ConnectAsync(options, t);
			}
			catch (Exception ex)
			{
				log.Error("Exception: " + ex.Message);
				OnPrintStatusLine(new PrintStatusLineEventArgs(_mParent, "MQTT " + _mParent._mLogPanel._mTabProperties.mMqttSettings.mHost + ": " + ex.Message, 5000));
			}
		}

		/// <summary>
		/// MqttTail::Open()
		/// </summary>
		/// <param name="topic"></param>
		/// <param name="loadAtStartup"></param>
		/// <param name="preferences"></param>
		/// <returns></returns>
		public override bool Open(string topic, int loadAtStartup, ref Preferences preferences)
		{
			log.Info(">>ENTER<< Open()");

			// Taken before any setup, so option building and connecting together count toward the
			// 10 second connect limit below.
			DateTime now = DateTime.Now;

			Loading = true;

			// While _Pauzed is set, run's loop only collects lines and prints them as one batch
			// after the loop.
			this._Pauzed = true;

			this._mRemainer = string.Empty;

			mTopic = topic;
			_mLineCount = 0;
			_mTotalLines = 0;

			if (preferences.mGlobalSettings != null)
			{
				this._mMqttLinesThreshold = preferences.mGlobalSettings.mEventLineThreshold;
				this._mMqttTimeThreshold = preferences.mGlobalSettings.mEventTimeThreshold;
				this._mMqttSampleTime = preferences.mGlobalSettings.mEventSampleTime;
				this._mNumScrollLines = preferences.mGlobalSettings.mNumScrollLines;
				this._mCharsPerLine = preferences.mGlobalSettings.mMaxLineLength;

				// The receive timeout timer is started only when global settings exist.
				RunGuard(false);

				_mStreamReceiveTimeOutTimer.Interval = cTimeOutTimerPreload;
				_mStreamReceiveTimeOutTimer.Enabled = true;
				_mStreamReceiveTimeOutTimer.Tick += receiveTimeOutTimer_Tick;
				_mStreamReceiveTimeOutTimer.Start();
			}

			bool mConnected = false;

            try
			{
				// Only None and Password are handled; any other method builds no new client or
				// options, and the null check below then leaves mConnected false.
				switch (this._mParent._mLogPanel._mTabProperties.mMqttSettings.mAuthentication.AuthMethod)
				{
					case Preferences.eAuthMethod.None:
						this._mFactory = new MqttFactory();
						this._mClient = this._mFactory.CreateMqttClient();
						
						//avoid exceptions when mosquitto filter = # and we close the tab
						this._mClient.DisconnectedAsync += async e =>
						{
							// A disconnect that Stop asked for is neither reported nor made good.
							if (!this._mContinue)
							{
								return;
							}
							// This handler runs on every other disconnect, including the failed
							// connect attempts, so the dialog can appear more than once.
							MessageBox.Show("Unable to connect", "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

							// After an established connection drops, the client reconnects with
							// its last options; when it had not connected, it unsubscribes the
							// topic instead.
							if (e.ClientWasConnected)
							{
								// Use the current options as the new options.
								await this._mClient.ConnectAsync(this._mClient.Options);
							}
							else
							{
								await this._mClient.UnsubscribeAsync(this.mTopic);
							}
						};

						if (this._mParent._mLogPanel._mTabProperties.mMqttSettings.mTCP)
						{
							// Each open uses a fresh random client id and a clean session, so the
							// broker keeps no session from earlier opens. TCP uses host and port;
							// the WebSocket branch passes mHost alone as the server address.
							this._mOptions = new MqttClientOptionsBuilder()
									.WithClientId(Guid.NewGuid().ToString())
									.WithTcpServer(this._mParent._mLogPanel._mTabProperties.mMqttSettings.mHost, this._mParent._mLogPanel._mTabProperties.mMqttSettings.mPort)
									.WithCleanSession(true)
									.Build();
						}
						else
						{
							this._mOptions = new MqttClientOptionsBuilder()
									.WithClientId(Guid.NewGuid().ToString())
									.WithWebSocketServer(this._mParent._mLogPanel._mTabProperties.mMqttSettings.mHost)
									.WithCleanSession(true)
									.Build();
						}
						break;
					// Same options as the None case plus credentials, but no disconnect handler is
					// attached here.
					case Preferences.eAuthMethod.Password:
						this._mFactory = new MqttFactory();
						this._mClient = this._mFactory.CreateMqttClient();

						if (this._mParent._mLogPanel._mTabProperties.mMqttSettings.mTCP)
						{
							this._mOptions = new MqttClientOptionsBuilder()
									.WithClientId(Guid.NewGuid().ToString())
									.WithCredentials(this._mParent._mLogPanel._mTabProperties.mMqttSettings.mUsername, this._mParent._mLogPanel._mTabProperties.mMqttSettings.mPassword)
									.WithTcpServer(this._mParent._mLogPanel._mTabProperties.mMqttSettings.mHost, this._mParent._mLogPanel._mTabProperties.mMqttSettings.mPort)
									.WithCleanSession(true)
									.Build();
						}
						else
						{
							this._mOptions = new MqttClientOptionsBuilder()
									.WithClientId(Guid.NewGuid().ToString())
									.WithCredentials(this._mParent._mLogPanel._mTabProperties.mMqttSettings.mUsername, this._mParent._mLogPanel._mTabProperties.mMqttSettings.mPassword)
									.WithWebSocketServer(this._mParent._mLogPanel._mTabProperties.mMqttSettings.mHost)
									.WithCleanSession(true)
									.Build();
						}
						break;
				}

				// mConnected at this point only means a client and options were built; the
				// connection is attempted below.
				if (this._mClient != null && this._mOptions != null)
				{
					mConnected = true;
				}
			}
			catch (InvalidOperationException ex1)
			{
				log.Error("Exception: " + ex1.Message + "," + ex1.StackTrace);
				MessageBox.Show(ex1.Message, "Invalid operation", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				_mStreamReceiveTimeOutTimer.Stop();
				_mStreamReceiveTimeOutTimer.Enabled = false;
			}
			catch (Exception ex2)
			{
				log.Error("Exception: " + ex2.Message + "," + ex2.StackTrace);
				MessageBox.Show(ex2.Message, "Invalid operation", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				_mStreamReceiveTimeOutTimer.Stop();
				_mStreamReceiveTimeOutTimer.Enabled = false;
			}

			if (mConnected)
			{
				string clientId = Guid.NewGuid().ToString();

				CancellationTokenSource mTokenSource = new CancellationTokenSource();
				CancellationToken mToken = mTokenSource.Token;
				ConnectAsync(this._mOptions, mToken);

				// Application.DoEvents keeps the UI message loop running while the asynchronous
				// connect completes, since Open is called on the UI thread and blocking it would
				// freeze the form. A broker that does not answer within 10 s fails the open.
				while (!this._mClient.IsConnected && DateTime.Now - now < TimeSpan.FromSeconds(10))
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(10);
				}

				if (this._mClient.IsConnected)
				{
					// The subscribe task is not awaited, and the message handler is attached right
					// after the call.
					this._mClient.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic(this.mTopic).Build());

					// Runs once per received message on an MQTTnet thread. Indicator changes are
					// posted to the UI thread with BeginInvoke. The payload is printed as a
					// single-entry batch with the current _mLinesPerSecond, which this handler
					// does not update.
					this._mClient.ApplicationMessageReceivedAsync += async e =>
					{
						try
						{
							// Update the receiving indicator on the tab
							this._mParent.BeginInvoke(new MethodInvoker(() =>
							{
								this._mParent.UpdateTabReceivingIndicator(true);
							}));
						}
						catch (Exception ex)
						{
							log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
						}

						TrayIconUpdateEventArgs trayIconUpdateEventArgs = new TrayIconUpdateEventArgs(this._mParent, true);
						OnTrayIconUpdate(trayIconUpdateEventArgs);

						try
						{
							this.RunGuard(false);

							// Bytes are decoded with the platform's default encoding; any
							// exception while decoding or printing is logged and that message is
							// dropped.
							string message = System.Text.Encoding.Default.GetString(e.ApplicationMessage.Payload);
							mMqttLogMessages.Add(new KeyValuePair<string, string>((++_mLineCount).ToString(), message));
							PrintLineEventArgs printLineEventArgs = new PrintLineEventArgs(_mParent, this, mMqttLogMessages, 0, this._mLinesPerSecond, false);
							OnPrintLine(printLineEventArgs);
							mMqttLogMessages.Clear();
						}
						catch (InvalidOperationException ex1)
						{
							log.Error("Exception: " + ex1.Message + "," + ex1.StackTrace);
						}
						catch (Exception ex2)
						{
							log.Error("Exception: " + ex2.Message + "," + ex2.StackTrace);
						}
					};
				}
				else
				{
					// A broker that did not accept the connection within 10 s fails the open.
					return false;
				}
			}

			log.Info("<<EXIT >> Open()");
			Loading = false;

			// True only when a client and options were built and the connection succeeded.
			return mConnected;
		}

		public bool remoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// If the certificate is a valid, signed certificate, return true.
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		public bool localCertificateSelectionCallback(object sender, string targetHost, X509CertificateCollection certificates, X509Certificate localCertificate, string[] acceptableUsers)
		{
			// Returns true for every input.
			return true;
		}

		/// <summary>
		/// Thread.run()
		/// </summary>
		protected override void run()
		{
			// An empty format list is only logged; processing continues.
			if (Preferences.Instance.mGlobalSettings.mLogFormatProperties.Count == 0)
			{
				log.Error("**** mLogFormatProperties.Count == 0  => logFormat has been trunkated");
			}

			List<KeyValuePair<string, string>> msgList = new List<KeyValuePair<string, string>>();

			try
			{
				/* Update the progress bar on the tab */
				Parent._mLogPanel._mProgress = 0;
				ProgressUpdateEventArgs progressUpdateEventArgs = new ProgressUpdateEventArgs(Parent, Parent._mLogPanel._mProgress);

				this._mnow = DateTime.Now;

				/* Start parsing the log and process each of the lines. */

				int mMqttCount = _mMQttLog.Count;
				// Replays at most the last _mNumScrollLines entries: with 100 and 250 entries the
				// loop starts at 150, with 40 entries it starts at 0, and a negative setting
				// replays all.
				int mPreLineCount = _mNumScrollLines >= 0 ? Math.Max(0, mMqttCount - (_mNumScrollLines)) : 0;

				for (int mIndex = mPreLineCount; mIndex < mMqttCount; mIndex++)
				{
					msgList.Add(new KeyValuePair<string, string>((++_mLineCount).ToString(), _mMQttLog[mIndex]));
					TimeSpan ts = DateTime.Now - this._mnow;

					if (!_Pauzed)
					{
						// Example: with a line threshold of 50, a batch is flushed when it reaches
						// 51 entries, or earlier once its first entry is older than the time
						// threshold.
						if ((msgList.Count > _mMqttLinesThreshold) ||
							(msgList.Count > 0 && ts.TotalMilliseconds > _mMqttTimeThreshold))
						{
							this._mTotalLines += msgList.Count();

							if (ts.TotalMilliseconds > 0)
							{
								// Example: 51 lines collected over 200 ms gives (51 / 200) * 1000
								// = 255 lines per second.
								this._mLinesPerSecond = ((double)msgList.Count / (ts.TotalMilliseconds)) * 1000;
							}

							/* Update the receiving indicator on the tab */
							this._mParent.BeginInvoke(new MethodInvoker(delegate ()
							{
								this._mParent.UpdateTabReceivingIndicator(true);
							}));

							TrayIconUpdateEventArgs trayIconUpdateEventArgs = new TrayIconUpdateEventArgs(this._mParent, true);
							OnTrayIconUpdate(trayIconUpdateEventArgs);

							/* Progress bar */
							_mParent._mLogPanel._mProgress = (int)(100.0 * (mIndex / (double)mMqttCount));
							progressUpdateEventArgs = new ProgressUpdateEventArgs(_mParent, _mParent._mLogPanel._mProgress);
							OnUpdateProgress(progressUpdateEventArgs);

							/* Print the line */
							PrintLineEventArgs printLineEventArgs = new PrintLineEventArgs(_mParent, this, msgList, 0, this._mLinesPerSecond, false);
							OnPrintLine(printLineEventArgs);

							msgList.Clear();

							/* and blink the log icon on the tabpage */
							this._mParent.BeginInvoke(new MethodInvoker(delegate ()
							{
								this._mParent.UpdateTabReceivingIndicator(false);
							}));

							trayIconUpdateEventArgs = new TrayIconUpdateEventArgs(_mParent, false);
							OnTrayIconUpdate(trayIconUpdateEventArgs);

							// Restarting the clock makes the time threshold apply to the next
							// batch only.
							this._mnow = DateTime.Now;
						}
					}
				}

				// Prints lines still held after the loop, including every line when paused, since
				// no batch is flushed then.
				if (msgList.Count > 0)
				{
					/* Print the line */
					PrintLineEventArgs printLineEventArgs = new PrintLineEventArgs(_mParent, this, msgList, 0, this._mLinesPerSecond, false);
					OnPrintLine(printLineEventArgs);

					msgList.Clear();
				}

				/* Update the progress bar */
				this._mParent._mLogPanel._mProgress = 100;
				progressUpdateEventArgs = new ProgressUpdateEventArgs(this._mParent, this._mParent._mLogPanel._mProgress);
				OnUpdateProgress(progressUpdateEventArgs);

				// After the replay, run waits here and then sleeps in sample-time steps until Stop
				// clears _mContinue.
				this._sema.WaitOne();

				while (this._mContinue == true)
				{
					System.Threading.Thread.Sleep(this._mMqttSampleTime);
				}
			}
			catch (Exception ex)
			{
				// Any exception ends run after it is logged.
				log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
			}
		}
	}
}
