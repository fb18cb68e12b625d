/*
 * Receives HL7 messages over TCP. Start launches one background thread that binds the configured
 * port on all interfaces and, while Status is Started, checks for pending connections every 100
 * ms. Each accepted connection gets its own background thread, which reads MLLP frames, passes
 * each one to ReceivedMessages and writes a response until a read or a send fails or it is
 * cancelled. Status moves from Stopped to Starting, Started and Stopping, and back to Stopped.
 * Stop only sets Stopping: the accept thread then cancels and joins the connection threads, and
 * either it or the last connection thread to leave sets Stopped. The subThreads list is shared
 * between these threads under lockObject.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Jalmetor.Connectivity.Enums;
using Jalmetor.Connectivity.HL7.V2.Extensions;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.Connectivity.HL7.V2;

internal class Hl7Listener
{
	#region Fields

	/// <summary>
	/// Holds one entry per open connection thread, with the token source used to ask that thread to
	/// end. Each entry is removed by its own thread, under lockObject.
	/// </summary>
	private readonly List<(Thread Thread, CancellationTokenSource CancellationTokenSource)> subThreads;
	private readonly object									lockObject = new();

	#endregion

	#region Properties/Indexers/Events

	internal EHisListenerState		Status			{ get; private set; }
	internal Hl7ListenerConfigurationItems	ConfigurationItems	{ get; set; }
	internal ReceivedMessages		ReceivedMessages	{ get; }
	internal int				NumberOfOpenConnections	{ get { lock (lockObject) { return subThreads.Count; } } }
	internal MessageFiles			MessageFiles		{ get; set; }

	#endregion

	#region Constructors

	public Hl7Listener()
	{
		subThreads		= [];
		ConfigurationItems	= new Hl7ListenerConfigurationItems();
		// The message store gets a reference back to this listener.
		ReceivedMessages	= new ReceivedMessages(this);
		Status			= EHisListenerState.Stopped;
		MessageFiles		= new MessageFiles();
	}

	#endregion

	#region Methods

	/// <summary>
	/// Starts a thread that will listen for incoming connections.
	/// </summary>
	/// <returns>
	/// True on success, false otherwise.
	/// </returns>
	internal bool Start()
	{
		bool success = true;

		LoggerExtensions.LogInterfaceCalled($"{nameof(Hl7Listener)}: HL7Listener.Start() method", "this.ConfigurationItems", ConfigurationItems.ToString());

		try
		{
			if (ConfigurationItems.IsValid)
			{
				// Starting is only allowed from Stopped. True is returned as soon as the accept
				// thread runs, before the port is bound, so a later bind failure shows only in the
				// log and as a return to Stopped.
				if (Status == EHisListenerState.Stopped)
				{
					SetStatus(EHisListenerState.Starting);
					try
					{
						var thread = new Thread(ListenForIncomingConnectionsThread) { IsBackground = true };

						thread.Start();
					}
					catch (Exception ex)
					{
						Logger.Error(ex, $"{nameof(Hl7Listener)}: The thread that will listen for incoming connections could not be started.");
						SetStatus(EHisListenerState.Stopped);
						success = false;
					}
				}
				else
				{
					Logger.Error($"{nameof(Hl7Listener)}: Expecting HL7Listener status to be {nameof(EHisListenerState.Stopped)}, is however {Status.ToString()}.");
					success = false;
				}
			}
			else
			{
				Logger.Error($"{nameof(Hl7Listener)}: HL7Listener could not be started because configuration item(s) are not correct.");
				success = false;
			}
		}
		catch (Exception e)
		{
			Logger.Error(e, $"{nameof(Hl7Listener)}: Problem occurred while starting the HL7 listener.");
			success = false;
		}

		LoggerExtensions.LogInterfaceEnded($"{nameof(Hl7Listener)}: HL7Listener.Start() method", "return", success.ToString());
		return success;
	}

	/// <summary>
	/// Signals the HL7 Listener to stop.
	/// </summary>
	internal void Stop()
	{
		LoggerExtensions.LogInterfaceCalled($"{nameof(Hl7Listener)}: HL7Listener.Stop() method");
		lock (lockObject)
		{
			// Stopping a listener that is already stopped changes nothing. Otherwise the accept
			// loop notices the new status within about 100 ms.
			if (Status != EHisListenerState.Stopped)
			{
				SetStatus(EHisListenerState.Stopping);
			}
		}

		LoggerExtensions.LogInterfaceEnded($"{nameof(Hl7Listener)}: HL7Listener.Stop() method");
	}

	/// <summary>
	/// Thread that will listen for incoming connections.
	/// </summary>
	private void ListenForIncomingConnectionsThread()
	{
		try
		{
			TcpListener? tcpListener = null;

			Logger.Info($"{nameof(Hl7Listener)}: Begin of HL7Listener.{nameof(ListenForIncomingConnectionsThread)} method (thread ID {Thread.CurrentThread.ManagedThreadId}).");

			try
			{
				if (ConfigurationItems.LocalPortNumber is null)
				{
					// This exception is caught below, and the finally block then sets Stopped.
					throw new NullReferenceException("Local port number was null, cannot start");
				}

				tcpListener = new TcpListener(IPAddress.Any, ConfigurationItems.LocalPortNumber.Value);

				tcpListener.Start();
				// A Stop that came while starting stands: the loop below then does not run.
				if (Status == EHisListenerState.Starting)
				{
					SetStatus(EHisListenerState.Started);
				}

				while (Status == EHisListenerState.Started)
				{
					// Polling Pending instead of blocking in AcceptTcpClient lets the loop see a
					// status change between connections.
					if (tcpListener.Pending())
					{
						var tcpClient = tcpListener.AcceptTcpClient();
						var cts = new CancellationTokenSource();
						var thread = new Thread(data => HandleAcceptedConnectionThread(data, cts.Token))
						{
							IsBackground = true
						};

						// The entry is added before the thread starts, so the thread's own removal
						// in its finally block always finds it.
						lock (lockObject)
						{
							subThreads.Add((thread, cts));
						}

						thread.Start(tcpClient);
					}

					// The loop also sleeps after an accept, so it takes at most about ten
					// connections per second.
					Thread.Sleep(100);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, $"{nameof(Hl7Listener)}: Exception while listening to new connection threads");
			}
			finally
			{
				List<(Thread Thread, CancellationTokenSource CancellationTokenSource)> threadsToStop;

				lock (lockObject)
				{
					// With no connection threads left, the status goes straight to Stopped here;
					// otherwise the last connection thread to exit sets it.
					if (subThreads.Count == 0)
					{
						SetStatus(EHisListenerState.Stopped);
					}

					// The threads are joined on a copy, outside the lock, because each connection
					// thread takes lockObject while exiting; joining while holding the lock would
					// block both sides.
					threadsToStop = new List<(Thread Thread, CancellationTokenSource CancellationTokenSource)>(subThreads);
				}

				foreach ((Thread thread, var cancellationTokenSource) in threadsToStop)
				{
					try
					{
						// The token is only checked between messages, so Join waits until a
						// blocked read returns, times out or fails.
						cancellationTokenSource.Cancel();
						thread.Join();
					}
					catch (Exception e)
					{
						Logger.Error(e, $"{nameof(Hl7Listener)}: Problem occurred while aborting sub thread.");
					}
				}

				if (tcpListener != null)
				{
					tcpListener.Stop();
				}
			}

			Logger.Info($"{nameof(Hl7Listener)}: End of HL7Listener.{nameof(ListenForIncomingConnectionsThread)} method (thread ID {Thread.CurrentThread.ManagedThreadId}).");
		}
		catch
		{
			// ignored
		}
	}

	/// <summary>
	/// Thread that will handle an accepted connection. Sends encapsulated HL7 messages.
	/// </summary>
	/// <param name="data">TcpClient instance</param>
	/// <param name="token"></param>
	private void HandleAcceptedConnectionThread(object? data, CancellationToken token)
	{
		try
		{
			if (data is not TcpClient tcpClient)
			{
				throw new ArgumentNullException(nameof(data));
			}

			NetworkStream? networkStream = null;

			Logger.Info($"{nameof(Hl7Listener)}: Begin of HL7Listener.{nameof(HandleAcceptedConnectionThread)} method (thread ID {Thread.CurrentThread.ManagedThreadId}).");

			try
			{
				bool continueProcessing = true;

				networkStream = tcpClient.GetStream();

				// Only a positive value is applied; null or zero leaves reads and writes without a
				// timeout. The value goes straight to the stream properties, which count in
				// milliseconds.
				if (ConfigurationItems.Timeout is > 0)
				{
					networkStream.ReadTimeout = ConfigurationItems.Timeout.Value;
					networkStream.WriteTimeout = ConfigurationItems.Timeout.Value;
				}

				while (continueProcessing)
				{
					if (token.IsCancellationRequested)
					{
						break;
					}

					// A read that times out throws, which ends the loop through the catch below
					// and closes the connection.
					if (Mllp.ReceiveMessage(networkStream, out byte[] receivedMessage))
					{
						ReceivedMessages.HandleReceivedMessage(receivedMessage,
							out string requestMessageAsString,
							out bool isMessageHandled,
							out bool isMessageCorrect,
							out string errorMessage);

						// If the response cannot be sent, the connection is closed rather than
						// reading another message.
						if (!ResponseMessage.Send(networkStream,
							    requestMessageAsString,
							    isMessageHandled,
							    isMessageCorrect,
							    errorMessage))
						{
							continueProcessing = false;
						}
					}
					else
					{
						// no complete message found, is assumed that the connection has been lost
						continueProcessing = false;
					}
				}
			}
			catch (Exception e)
			{
				Logger.Error(e, $"{nameof(Hl7Listener)}: Error while accepting connection thread");
			}
			finally
			{
				try
				{
					tcpClient.Close();
					networkStream?.Dispose();
				}
				catch (Exception e)
				{
					Logger.Error(e, $"{nameof(Hl7Listener)}: Error while closing the connection");
				}

				lock (lockObject)
				{
					for (int i = 0; i < subThreads.Count; i++)
					{
						// The thread finds its own entry by comparing managed thread ids.
						if (Thread.CurrentThread.ManagedThreadId == subThreads[i].Thread.ManagedThreadId)
						{
							subThreads.RemoveAt(i);
							// Once Stop has been requested, the last connection thread to exit
							// completes the move to Stopped.
							if (Status is EHisListenerState.Stopping && subThreads.Count == 0)
							{
								SetStatus(EHisListenerState.Stopped);
							}

							break;
						}
					}
				}
			}

			Logger.Info($"{nameof(Hl7Listener)}: End of HL7Listener.{nameof(HandleAcceptedConnectionThread)} method (thread ID {Thread.CurrentThread.ManagedThreadId}).");
		}
		catch
		{
			// ignored
		}
	}

	/// <summary>
	/// Status is written from the caller, the accept thread and the connection threads; only some
	/// of these calls hold lockObject.
	/// </summary>
	private void SetStatus(EHisListenerState newStatus)
	{
		Logger.Info($"{nameof(Hl7Listener)}: Setting HL7Listener Status from {Status} to {newStatus.ToString()} (thread ID {Thread.CurrentThread.ManagedThreadId}).");
		Status = newStatus;
	}

	#endregion
}
