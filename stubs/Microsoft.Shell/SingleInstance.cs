// Stands in for Microsoft's "SingleInstance.cs" sample (namespace Microsoft.Shell), which no registry serves.
// The first instance owns a named mutex and listens on a named pipe for the command lines of
// later instances; it hands each to SignalExternalCommandLineArgs on the UI dispatcher.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Shell
{
    /// <summary>
    /// The application that runs as a single instance.
    /// </summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// Makes sure only one instance of <typeparamref name="TApplication"/> runs for the current user.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private const int ConnectTimeoutMilliseconds = 5000;

        private static Mutex singleInstanceMutex;
        private static CancellationTokenSource listenerCancellation;

        /// <summary>
        /// Returns true for the first instance; a later instance hands its command line to the first and gets false.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string applicationIdentifier = uniqueName + Environment.UserName;
            string channelName = applicationIdentifier + "SingleInstanceIPCChannel";

            singleInstanceMutex = new Mutex(true, applicationIdentifier, out bool firstInstance);
            if (firstInstance)
            {
                listenerCancellation = new CancellationTokenSource();
                var listener = new Thread(() => Listen(channelName, listenerCancellation.Token)) { IsBackground = true };
                listener.Start();
            }
            else
            {
                SignalFirstInstance(channelName, Environment.GetCommandLineArgs());
            }

            return firstInstance;
        }

        /// <summary>
        /// Stops listening and releases the mutex.
        /// </summary>
        public static void Cleanup()
        {
            listenerCancellation?.Cancel();
            listenerCancellation = null;
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static void Listen(string channelName, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using (var server = new NamedPipeServerStream(channelName, PipeDirection.In, 1,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        server.WaitForConnectionAsync(token).Wait(token);
                        var reader = new BinaryReader(server);
                        var args = new List<string>();
                        for (int count = reader.ReadInt32(); count > 0; count--)
                        {
                            args.Add(reader.ReadString());
                        }
                        ActivateFirstInstance(args);
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception)
                {
                    // a broken hand-over from a later instance must not stop the listener
                }
            }
        }

        private static void SignalFirstInstance(string channelName, IList<string> args)
        {
            using (var client = new NamedPipeClientStream(".", channelName, PipeDirection.Out))
            {
                client.Connect(ConnectTimeoutMilliseconds);
                var writer = new BinaryWriter(client);
                writer.Write(args.Count);
                foreach (var arg in args)
                {
                    writer.Write(arg);
                }
                writer.Flush();
            }
        }

        private static void ActivateFirstInstance(IList<string> args)
        {
            var application = Application.Current;
            application?.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() => ((TApplication)application).SignalExternalCommandLineArgs(args)));
        }
    }
}
