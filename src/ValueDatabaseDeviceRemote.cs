/*
 * Supplies value database source text over the local network, and can play either end of the
 * exchange. A listener answers UDP discovery broadcasts, accepts TCP clients, serves named text
 * assets from Unity's Resources folder and pushes lists of changed files. A client scans for
 * listeners, keeps one TCP connection, requests text into a cache and bumps source timestamps when
 * changes arrive. Both ends run the same loop, MessageProcessor, which frames every message as a
 * 12-byte header of three network-order ints (version, id, size) followed by size payload bytes.
 * Network threads stop when their flag is set or when the owning device has been collected.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using UnityEngine;

/// <summary>
/// Source device reached only through Instance, since the constructor is private; it owns one
/// client and one listener, each built with a weak reference back to this object.
/// </summary>
public class ValueDatabaseDeviceRemote : ValueDatabase.SourceDevice
{
  /// <summary>
  /// Service side of live update: one thread answers discovery broadcasts, another accepts TCP
  /// connections, and each accepted socket gets its own client thread.
  /// </summary>
  public class LiveUpdateListener
  {
    /// <summary>
    /// The weak reference lets the owner be collected while threads still run; every thread loop
    /// checks owner.IsAlive and exits once it is gone.
    /// </summary>
    public LiveUpdateListener(object _owner)
    {
      owner = new WeakReference(_owner);
    }

    /// <summary>
    /// Each thread is only created when its field is null, so calling Start twice does not open the
    /// ports twice.
    /// </summary>
    public void Start()
    {
      if (broadcast_listen_thread == null)
      {
        stop_broadcast_listen_thread = false;
        broadcast_listen_thread = new Thread(BroadcastListenThread);
        broadcast_listen_thread.Name = "VDB Broadcast";
        broadcast_listen_thread.Start();
        // Blocks until the new thread reports alive and throws if that takes longer than
        // vdb_timeout seconds.
        ThreadWaitAlive(broadcast_listen_thread, vdb_timeout);
      }
      if (connection_listen_thread == null)
      {
        stop_connection_listen_thread = false;
        connection_listen_thread = new Thread(ConnectionListenThread);
        connection_listen_thread.Name = "VDB Connection Listen";
        connection_listen_thread.Start();
        ThreadWaitAlive(connection_listen_thread, vdb_timeout);
      }
    }

    /// <summary>
    /// Only the broadcast thread is checked, so this reports true even if the connection thread has
    /// not been created yet.
    /// </summary>
    public bool IsRunning()
    {
      return broadcast_listen_thread != null;
    }

    /// <summary>
    /// Both stop flags are set before either join, so the two threads wind down at the same time;
    /// each join throws if its thread takes more than vdb_timeout seconds to finish.
    /// </summary>
    public void Stop()
    {
      stop_broadcast_listen_thread = true;
      stop_connection_listen_thread = true;
      if (broadcast_listen_thread != null)
      {
        ThreadWaitJoin(broadcast_listen_thread, vdb_timeout);
        broadcast_listen_thread = null;
      }
      if (connection_listen_thread != null)
      {
        ThreadWaitJoin(connection_listen_thread, vdb_timeout);
        connection_listen_thread = null;
      }
    }

    /// <summary>
    /// Replies to each datagram starting with VALUEDATABASEDEVICE by sending
    /// VALUEDATABASESERVICE;machine name back to the sender, which the scanning client turns into
    /// an "ip;name" entry.
    /// </summary>
    void BroadcastListenThread()
    {
      try
      {
        IPEndPoint ep = new IPEndPoint(IPAddress.Any, VDB_BROADCAST_PORT);
        using UdpClient listener = new UdpClient(ep);

        while (!stop_broadcast_listen_thread && owner.IsAlive)
        {
          // Polling Available keeps Receive from blocking, so the stop flag and owner are checked
          // at least once a second.
          if (listener.Available > 0)
          {
            Byte[] data = listener.Receive(ref ep);
            string text = System.Text.Encoding.ASCII.GetString(data);

            // Prefix match only; anything after the prefix is ignored and any other datagram gets
            // no reply.
            if (text.StartsWith("VALUEDATABASEDEVICE"))
            {
              Byte[] send_msg = System.Text.Encoding.ASCII.GetBytes("VALUEDATABASESERVICE;" + Environment.MachineName);
              listener.Send(send_msg, send_msg.Length, ep);
            }
          }
          else
            Thread.Sleep(1000);
        }
        listener.Close();

        if (!owner.IsAlive)
          ThreadLog("Stopped as the value database was destroyed");
        else
          ThreadLog("Stopped");
      }
      catch (Exception ex)
      {
        ThreadLog("Failed with exception " + ex.Message);
      }
    }

    /// <summary>
    /// Accepts one pending connection per pass and sleeps a second when none is waiting, so new
    /// clients can wait up to a second to be accepted.
    /// </summary>
    void ConnectionListenThread()
    {
      try
      {
        TcpListener listener = new TcpListener(IPAddress.Any, VDB_DATA_PORT);
        listener.Start();

        while (!stop_connection_listen_thread && owner.IsAlive)
        {
          // Pending keeps AcceptSocket from blocking, so the stop check runs at least once a
          // second.
          if (listener.Pending())
          {
            ClientState cs = new ClientState();
            cs.socket = listener.AcceptSocket();
            ThreadLog("Accepted connection from " + cs.socket.RemoteEndPoint.ToString());

            cs.client_thread = new Thread(ClientThread);
            cs.client_thread.Name = "VDB Client";
            cs.client_thread.Start(cs);

            // The state is added to clients only after its thread is alive; the client thread
            // removes it again in its finally block, both under the clients lock.
            ThreadWaitAlive(cs.client_thread, vdb_timeout);

            lock (clients)
            {
              clients.Add(cs);
            }
          }
          else
            Thread.Sleep(1000);
        }
        listener.Stop();
      }
      catch (Exception ex)
      {
        ThreadLog("Failed with exception " + ex.Message);
      }
    }

    /// <summary>
    /// Runs the shared message loop for one accepted socket until it closes, the listener is
    /// stopped, or the owner is collected.
    /// </summary>
    void ClientThread(object arg)
    {
      ThreadLog("Client started");
      ClientState cs = (ClientState)arg;

      try
      {
        Socket socket = cs.socket;
        // Passing true makes this end send a keep-alive every 5 seconds; the client echoes it,
        // which keeps both sides' 15-second timeout from firing.
        MessageProcessor(socket, CheckStop, SendMessages, ProcessMessage, true);
        ThreadLog("Client stopped");
      }
      catch (Exception ex)
      {
        ThreadLog("Failed with exception " + ex.Message);
      }
      finally
      {
        // Runs on every exit path, so a failed client never stays in the list that
        // SendUpdateFileList writes to.
        cs.socket.Close();
        lock (clients)
          clients.Remove(cs);
      }
    }

    /// <summary>
    /// Client threads share the connection thread's stop flag, so Stop also ends every connected
    /// client.
    /// </summary>
    bool CheckStop()
    {
      return stop_connection_listen_thread || !owner.IsAlive;
    }

    /// <summary>
    /// Only resource requests are queued here; loading waits for UpdateResourceLoader. Always
    /// returns true, so no message makes the loop disconnect.
    /// </summary>
    bool ProcessMessage(Socket socket, int msg, int sz, byte[] buff)
    {
      if (msg == VDB_MESSAGE_RESOURCE_REQUEST)
      {
        string name = System.Text.Encoding.ASCII.GetString(buff, 0, sz);
        lock (resources)
        {
          ThreadLog("Received request for " + name);
          resources.Add(new ResourceRequest(socket, name));
        }
      }
      return true;
    }

    void SendMessages(Socket socket)
    {
    }

    /// <summary>
    /// Drains queued requests on the calling thread rather than a network thread, so Resources.Load
    /// runs wherever this is called from.
    /// </summary>
    public void UpdateResourceLoader()
    {
      ResourceRequest[] temp = null;

      // Swapping the list out under the lock keeps the lock short; requests arriving during
      // loading wait for the next call.
      lock (resources)
      {
        temp = resources.ToArray();
        resources.Clear();
      }

      for (int i = 0; i < temp.Length; i++)
      {
        string resource = temp[i].resource;
        try
        {
          // If nothing loads under that name, or it is not a TextAsset, an exception is thrown and
          // caught below, and the requester gets no reply, so it waits out its own timeout.
          TextAsset file = (TextAsset)Resources.Load(resource);
          ThreadLog("Loaded " + resource);

          // Reply payload is "name;text"; the client splits at the first ';', so the text may
          // contain semicolons but the name must not.
          StringBuilder msg = new StringBuilder(resource.Length + 1 + file.text.Length);
          msg.Append(resource);
          msg.Append(";");
          msg.Append(file.text);

          // Encoded as UTF8 to match the client's decode; the byte count, not the character count,
          // goes in the header.
          Byte[] buff = System.Text.Encoding.UTF8.GetBytes(msg.ToString());
          MessageSend(temp[i].socket, VDB_MESSAGE_RESOURCE, buff.Length, buff);
        }
        catch (Exception ex)
        {
          Debug.Log("Failed to load " + resource + " with error " + ex.ToString());
        }
      }
    }

    // Sends a ';' delimited list of updated files
    public void SendUpdateFileList(List<string> files)
    {
      if (files.Count == 0)
        return;

      // Capacity is an estimate of 100 characters per name; for ["a", "b"] the payload is "a;b".
      StringBuilder files_sep = new StringBuilder(files.Count * 100);
      files_sep.Append(files[0]);
      for (int i = 1; i < files.Count; i++)
      {
        files_sep.Append(";");
        files_sep.Append(files[i]);
      }

      Byte[] buff = System.Text.Encoding.ASCII.GetBytes(files_sep.ToString());

      // Holding the clients lock stops connection and client threads from adding or removing
      // entries mid-loop.
      lock (clients)
      {
        for (int i = 0; i < clients.Count; i++)
        {
          // A failed send to one client is logged and the loop carries on to the rest.
          try
          {
            MessageSend(clients[i].socket, VDB_MESSAGE_CHANGED_FILES, buff.Length, buff);
            Debug.Log("Sent update to client " + i.ToString());
          }
          catch
          {
            Debug.Log("Failed to send update to client " + i.ToString());
          }
        }
      }
    }

    /// <summary>
    /// Links an accepted socket to its thread so ClientThread can close and unlist it.
    /// </summary>
    private class ClientState
    {
      public Socket socket;
      public Thread client_thread;
    };

    /// <summary>
    /// Weak reference to the owning device; threads poll IsAlive.
    /// </summary>
    WeakReference owner;
    Thread broadcast_listen_thread;
    bool stop_broadcast_listen_thread;
    Thread connection_listen_thread;
    bool stop_connection_listen_thread;
    List<ClientState> clients = new List<ClientState>();

    /// <summary>
    /// A queued request remembers its socket so the reply goes back on the connection that asked.
    /// </summary>
    private class ResourceRequest
    {
      public ResourceRequest(Socket s, string r)
      {
        socket = s;
        resource = r;
      }
      public Socket socket;
      public string resource;
    };
    /// <summary>
    /// Filled by client threads and emptied by UpdateResourceLoader, always under its own lock.
    /// </summary>
    List<ResourceRequest> resources = new List<ResourceRequest>();
  };

  /// <summary>
  /// Device side of live update: a scan thread discovers listeners over UDP and one data thread
  /// holds the TCP connection and a cache of requested text.
  /// </summary>
  public class LiveUpdateClient
  {
    public LiveUpdateClient(object _owner)
    {
      owner = new WeakReference(_owner);
    }

    /// <summary>
    /// A data thread that ended on its own leaves connection_ended set; reading this property joins
    /// and clears it, so it can block up to vdb_timeout.
    /// </summary>
    public bool IsConnected
    {
      get
      {
        // check if something went wrong and we lost our connection
        if (connection_ended)
          Disconnect();

        return data_thread != null;
      }
    }

    /// <summary>
    /// Returns a snapshot of "ip;machine name" strings, the form Connect accepts.
    /// </summary>
    public string[] detected_services
    {
      get
      {
        string[] rs;
        lock (services)
        {
          rs = services.Select(a => a.ip).ToArray();
        }
        return rs;
      }
    }

    /// <summary>
    /// Only starts a scan thread when none exists; waits until it is alive.
    /// </summary>
    public void BeginScanning()
    {
      if (scan_thread == null)
      {
        stop_scan_thread = false;
        scan_thread = new Thread(ScanThread);
        scan_thread.Name = "VDB Scan";
        scan_thread.Start();
        ThreadWaitAlive(scan_thread, vdb_timeout);
      }
    }

    /// <summary>
    /// Joins the scan thread, throwing after vdb_timeout seconds, and clears it so BeginScanning
    /// can start again.
    /// </summary>
    public void EndScanning()
    {
      if (scan_thread != null)
      {
        stop_scan_thread = true;
        ThreadWaitJoin(scan_thread, vdb_timeout);
        scan_thread = null;
      }
    }
    /// <summary>
    /// Holds the full string passed to Connect, including any ";name" part, and is empty while
    /// disconnected.
    /// </summary>
    public string current_connection = string.Empty;

    /// <summary>
    /// Does nothing while a data thread already exists, so connecting to a second address needs
    /// Disconnect first.
    /// </summary>
    public void Connect(string device_ip_address)
    {
      // check if something went wrong and we lost our connection
      if (connection_ended)
        Disconnect();

      if (data_thread == null)
      {
        current_connection = device_ip_address;
        connection_ended = false;
        stop_data_thread = false;
        // requests sent on an earlier connection get no reply on this one, so they are sent again
        lock (source_cache)
          foreach (var c in source_cache)
            c.Value.pending = false;
        data_thread = new Thread(DataThread);
        data_thread.Name = "VDB Data";

        string ip = device_ip_address;
        int service_name_start = ip.IndexOf(";");
        if (service_name_start != -1)
          ip = ip.Substring(0, service_name_start);

        var args = new ConnectionArgs();
        args.ip = ip;
        args.port = VDB_DATA_PORT;
        data_thread.Start(args);
        ThreadWaitAlive(data_thread, vdb_timeout);
      }
    }

    public void Disconnect()
    {
      if (data_thread != null)
      {
        stop_data_thread = true;
        ThreadWaitJoin(data_thread, vdb_timeout);
        data_thread = null;
        connection_ended = false;
        current_connection = string.Empty;
      }
    }

    /// <summary>
    /// Each pass broadcasts one query, reads at most one reply, ages every known service, then
    /// sleeps 2 seconds.
    /// </summary>
    void ScanThread()
    {
      VDBLog(false, "Scanning for live update services");

      try
      {
        using UdpClient udpClient = new UdpClient();
        udpClient.EnableBroadcast = true;

        Byte[] query_msg = System.Text.Encoding.ASCII.GetBytes("VALUEDATABASEDEVICE");
        IPEndPoint ep_send = new IPEndPoint(vdb_broadcast_address, VDB_BROADCAST_PORT);
        IPEndPoint ep_recv = new IPEndPoint(IPAddress.Any, 0);

        while (!stop_scan_thread && owner.IsAlive)
        {
          // Sends the query before checking for replies, so replies to this send are usually read
          // on a later pass.
          udpClient.Send(query_msg, query_msg.Length, ep_send);

          if (udpClient.Available > 0)
          {
            Byte[] data = udpClient.Receive(ref ep_recv);
            string text = System.Text.Encoding.ASCII.GetString(data);

            if (text.StartsWith("VALUEDATABASESERVICE"))
            {
              lock (services)
              {
                // scan result - build full device ip address
                string result = ep_recv.Address.ToString() + ";" + text.Substring(text.IndexOf(';') + 1);

                // A service is keyed by its full "ip;name" string, so the same address with a new
                // machine name counts as a new service.
                ServiceAddress sa = null;
                for (int s = 0; s < services.Count; s++)
                {
                  if (services[s].ip == result)
                  {
                    sa = services[s];
                    break;
                  }
                }
                if (sa == null)
                {
                  sa = new ServiceAddress();
                  sa.ip = result;
                  services.Add(sa);
                  VDBLog(false, "Found new service: " + result);
                }
                sa.age = 0;
              }
            }
          }

          // A reply sets age to 0 and this pass makes it 1; about ten more silent passes, around
          // 20 seconds, take it to 10 and remove it.
          lock (services)
          {
            int i = 0;
            while (i < services.Count)
            {
              if (services[i].age < 10)
              {
                services[i].age++;
                i++;
              }
              else
              {
                VDBLog(false, "Removed service " + services[i].ip + " as it has gone silent");
                services.RemoveAt(i);
              }
            }
          }
          Thread.Sleep(2000);
        }
        udpClient.Close();

        if (!owner.IsAlive)
          ThreadLog("Stopped scanning as the value database was destroyed");
        else
          ThreadLog("Stopped scanning");
        VDBLog(false, "Stopped scanning for live update services");
      }
      catch (Exception ex)
      {
        ThreadLog("Failed with exception " + ex.Message);
        VDBLog(true, "Scanning service failed with error: " + ex.Message);
      }
    }

    /// <summary>
    /// Connects with 1-second timeouts, then hands the socket to the shared loop, which raises them
    /// to 5 seconds.
    /// </summary>
    void DataThread(object _args)
    {
      ConnectionArgs args = (ConnectionArgs)_args;

      VDBLog(true, "Connecting to live update service at " + args.ip + ":" + args.port.ToString());

      try
      {
        IPAddress ip = IPAddress.Parse(args.ip);
        using Socket socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        socket.SendTimeout = 1000;
        socket.ReceiveTimeout = 1000;
        socket.Connect(ip, args.port);

        VDBLog(true, "  Connection successful");

        // Passing false makes this end echo keep-alives instead of sending its own.
        MessageProcessor(socket, CheckStop, SendMessages, ProcessMessage, false);

        // When we stay in the while loop, Unity crash on exit, so we need to check
        // if the socket is still alive. If it does, Unity will work well when exitting. 
        if (!socket.Connected)
        {
          ThreadLog("Socket disconnected");
        }
        else
        {
          if (!owner.IsAlive)
            ThreadLog("Stopped as the value database was destroyed");
          else
            ThreadLog("Stopped");

          //Unity crash on exit unless you close the socket
          socket.Close();
        }
        VDBLog(true, "Disconnected from live update service");
      }
      catch (Exception ex)
      {
        VDBLog(true, "Live update connection failed with error " + ex.Message);
      }
      // Set on every exit, including failures, so IsConnected and Connect can join the finished
      // thread and clear data_thread.
      connection_ended = true;
    }

    bool CheckStop()
    {
      return stop_data_thread || !owner.IsAlive;
    }

    /// <summary>
    /// Handles resource replies and changed-file lists; keep-alives are handled inside
    /// MessageProcessor and never reach here.
    /// </summary>
    bool ProcessMessage(Socket socket, int msg, int sz, byte[] buff)
    {
      if (msg == VDB_MESSAGE_RESOURCE)
      {
        // resource response
        string resource = System.Text.Encoding.UTF8.GetString(buff, 0, sz);

        // Splits at the first ';' only, so "a.txt;x;y" gives name "a.txt" and contents "x;y".
        int seperator_index = resource.IndexOf(';');
        string name = resource.Substring(0, seperator_index);
        string contents = resource.Substring(seperator_index + 1);

        VDBLog(false, "Received update to " + name);

        lock (source_cache)
        {
          CacheEntry entry;
          // Replies for names never requested through GetResource are dropped, since only existing
          // cache entries are updated.
          if (source_cache.TryGetValue(name, out entry))
          {
            entry.text = contents;
            entry.pending = false;
            entry.outofdate = false;
          }
        }
      }
      else if (msg == VDB_MESSAGE_CHANGED_FILES)
      {
        // Empty entries are dropped, so "a;;b" yields two names.
        string source = System.Text.Encoding.ASCII.GetString(buff, 0, sz);
        string[] changed_files = source.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

        // Files in the cache are requested again at once and marked pending, so SendMessages will
        // not send a duplicate; timestamps are then bumped through the Instance singleton.
        VDBLog(false, "Received list of changed files");

        lock (source_cache)
        {
          for (int i = 0; i < changed_files.Length; i++)
          {
            CacheEntry cache;
            if (source_cache.TryGetValue(changed_files[i], out cache))
            {
              VDBLog(false, "  " + changed_files[i] + " (in use - requesting update)");
              // it's in our cache and out of date - request the new version
              Byte[] buff_send = System.Text.Encoding.ASCII.GetBytes(changed_files[i]);
              MessageSend(socket, VDB_MESSAGE_RESOURCE_REQUEST, buff_send.Length, buff_send);
              cache.outofdate = true;
              cache.pending = true;
            }
            else
              VDBLog(false, "  " + changed_files[i] + " (not in use)");
          }
        }

        // now tell the client to update
        Instance.NotifyClientOfChanges(changed_files);
      }
      return true;
    }

    /// <summary>
    /// Idle callback on the data thread: sends a request for each stale entry not already pending,
    /// but only after GetResource has set new_requests.
    /// </summary>
    void SendMessages(Socket socket)
    {
      lock (source_cache)
      {
        if (new_requests)
        {
          foreach (var c in source_cache)
          {
            if (c.Value.outofdate && !c.Value.pending)
            {
              Byte[] buff_send = System.Text.Encoding.ASCII.GetBytes(c.Value.name);
              MessageSend(socket, VDB_MESSAGE_RESOURCE_REQUEST, buff_send.Length, buff_send);
              c.Value.pending = true;
              VDBLog(false, "Request sent for " + c.Value.name);
            }
          }
          new_requests = false;
        }
      }
    }

    /// <summary>
    /// Returns at once if the cached text is current; otherwise flags the data thread to request it
    /// and polls every 100 ms until it arrives or timeout_seconds pass.
    /// </summary>
    public bool GetResource(string name, float timeout_seconds, out string result)
    {
      result = string.Empty;
      lock (source_cache)
      {
        CacheEntry entry;
        // A name seen for the first time gets an entry that starts out of date, so the first call
        // always goes to the network.
        if (!source_cache.TryGetValue(name, out entry))
        {
          entry = new CacheEntry();
          entry.name = name;
          source_cache.Add(name, entry);
        }
        if (!entry.outofdate)
        {
          result = entry.text;
          return true;
        }
        // let the data thread send the request
        new_requests = true;
      }

      // With a timeout of zero the loop never runs, so the call returns false unless the cache
      // already held current text.
      DateTime start = DateTime.Now;
      while ((DateTime.Now - start).TotalSeconds < timeout_seconds)
      {
        Thread.Sleep(100);
        lock (source_cache)
        {
          // Indexing without a check works because entries are added but never removed from
          // source_cache.
          CacheEntry entry = source_cache[name];
          if (!entry.outofdate)
          {
            result = entry.text;
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// pending means a request is on the wire; outofdate means text must not be served until a
    /// reply arrives.
    /// </summary>
    public class CacheEntry
    {
      public bool pending;
      public string name = string.Empty;
      public bool outofdate = true;
      public string text = string.Empty;
    }

    /// <summary>
    /// Written by the data thread when it ends, read by the caller's thread in IsConnected and
    /// Connect.
    /// </summary>
    bool connection_ended;
    WeakReference owner;
    Thread scan_thread;

    private class ServiceAddress
    {
      public string ip;
      public int age;
    };
    /// <summary>
    /// Discovered listeners with their age in scan passes since the last reply, guarded by its own
    /// lock.
    /// </summary>
    List<ServiceAddress> services = new List<ServiceAddress>();
    bool stop_scan_thread;

    Thread data_thread;
    bool stop_data_thread;

    /// <summary>
    /// Set by GetResource and cleared by SendMessages, both under the source_cache lock.
    /// </summary>
    bool new_requests;
    Dictionary<string, CacheEntry> source_cache = new Dictionary<string, CacheEntry>();

    private class ConnectionArgs
    {
      public string ip;
      public int port;
    };
  };

  /// <summary>
  /// Each helper holds only a weak reference back to this device.
  /// </summary>
  ValueDatabaseDeviceRemote()
  {
    client = new LiveUpdateClient(this);
    listener = new LiveUpdateListener(this);
  }

  LiveUpdateClient client;
  LiveUpdateListener listener;

  public class SourceFile : ValueDatabase.SourceFile
  {
    public string file_text;

    public override string GetText()
    {
      return file_text;
    }
  };

  /// <summary>
  /// Source files handed to the value database, keyed by full name and accessed under
  /// ValueDatabase.GetLock().
  /// </summary>
  Dictionary<string, SourceFile> sources = new Dictionary<string, SourceFile>();
  /// <summary>
  /// Shared counter: new sources take its current value, and Connect and NotifyClientOfChanges
  /// raise it before stamping sources.
  /// </summary>
  ulong next_timestamp = 1;
  /// <summary>
  /// Static, so it is set for the whole process while the listener runs, and makes LoadFile skip
  /// waiting for network replies.
  /// </summary>
  static bool is_listener_active = false;

  /// <summary>
  /// Returns null when disconnected or when the text does not arrive in time; otherwise returns one
  /// SourceFile object per name, reused and refreshed on later loads.
  /// </summary>
  public override ValueDatabase.SourceFile LoadFile(string _name, ValueDatabase.SourceFile relative_to = null)
  {
    // error if we have no connection
    if (client == null || !client.IsConnected)
      return null;

    // are we loading a resource over the network?
    // these are different in that you can load non-text resources from them (mostly)
    // but ultimately they are identified by their end name
    // they can exist anywhere in the resource folder (it is recursive)
    string local_name = GetFullName(_name, relative_to);

    VDBLog(false, "Loading " + _name + " from live update service");

    // request resource from the connection
    string result = null;
    // When this process is also the listener the timeout is 0, so only already-cached text is
    // returned and the call never blocks.
    if(!client.GetResource(local_name, is_listener_active ? 0 : vdb_timeout, out result))
    {
      VDBLog(false, "  request timed out");
      return null;
    }

    // if we found it, create a source file for it
    lock (ValueDatabase.GetLock())
    {
      SourceFile new_source;
      // An existing source keeps its timestamp and only its text is replaced; a new one takes
      // next_timestamp unchanged.
      if (!sources.TryGetValue(local_name, out new_source))
      {
        new_source = new SourceFile();

        new_source.name = local_name;
        new_source.timestamp = next_timestamp;

        sources.Add(new_source.name, new_source);
      }
      new_source.file_text = result;
      return new_source;
    }
  }

  public void BeginScanning()
  {
    client.BeginScanning();
  }

  public void EndScanning()
  {
    client.EndScanning();
  }

  public string[] GetDetectedServices()
  {
    return client.detected_services;
  }

  /// <summary>
  /// After connecting, every known source gets a fresh timestamp, newer than any it held before.
  /// </summary>
  public void Connect(string ip)
  {
    client.Connect(ip);
    
    lock (ValueDatabase.GetLock())
    {
      next_timestamp++;
      foreach (var s in sources)
        s.Value.timestamp = next_timestamp;
    }
  }

  public void Disconnect()
  {
    client.Disconnect();
  }

  public bool IsConnected()
  {
    return client.IsConnected;
  }

  public string GetCurrentConnection()
  {
    return client.current_connection;
  }

  /// <summary>
  /// Called from the data thread when a changed-file list arrives; only sources already loaded get
  /// the new timestamp.
  /// </summary>
  private void NotifyClientOfChanges(string[] changed_files)
  {
    lock (ValueDatabase.GetLock())
    {
      // increment timestamp and precache changes
      next_timestamp++;
      for (int i = 0; i < changed_files.Length; i++)
      {
        SourceFile ss;
        if (sources.TryGetValue(changed_files[i], out ss))
          ss.timestamp = next_timestamp;
      }
    }
  }

  public void NotifyListenerOfChanges(List<string> changed_files)
  {
    if (listener != null)
      listener.SendUpdateFileList(changed_files);
  }

  /// <summary>
  /// Call regularly so queued resource requests from clients are loaded and answered.
  /// </summary>
  public void UpdateListener()
  {
    if(listener != null)
      listener.UpdateResourceLoader();
  }

  public void StartListener()
  {
    is_listener_active = true;
    listener.Start();
  }

  public void StopListener()
  {
    listener.Stop();
    is_listener_active = false;
  }

  public bool IsListening()
  {
    return listener.IsRunning();
  }

  /// <summary>
  /// Created on first access and shared by all callers, including the client's message handler.
  /// </summary>
  public static ValueDatabaseDeviceRemote Instance
  {
    get
    {
      if (_instance == null)
        _instance = new ValueDatabaseDeviceRemote();
      return _instance;
    }
  }

  static ValueDatabaseDeviceRemote _instance = null;

   #region Logging & errors
  /// <summary>
  /// Seconds allowed for any network thread to start or stop, and the default wait for a resource
  /// when this process is not listening.
  /// </summary>
  const float vdb_timeout = 30;

  /// <summary>
  /// Spins without sleeping until the thread is alive, throwing once max_wait seconds have passed.
  /// </summary>
  static void ThreadWaitAlive(Thread thread, float max_wait = 30)
  {
    DateTime time = DateTime.Now;
    while (!thread.IsAlive)
    {
      if ((DateTime.Now - time).TotalSeconds > max_wait)
        throw new System.ApplicationException("Value data base thread " + thread.Name + " failed to start");
    }
  }

  /// <summary>
  /// Converts seconds to milliseconds for Join, so 30 waits 30000 ms, and throws if the thread is
  /// still running after that.
  /// </summary>
  static void ThreadWaitJoin(Thread thread, float max_wait = 30)
  {
    if (!thread.Join((int)(1000 * max_wait)))
      throw new System.ApplicationException("Value data base thread " + thread.Name + " failed to stop");
  }

  static void ThreadLog(string msg)
  {
    Debug.Log(System.Threading.Thread.CurrentThread.Name + ":" + msg);
  }

  /// <summary>
  /// Writes to the Unity log with the thread name and also adds the message to the value database
  /// log, flagged when important.
  /// </summary>
  static void VDBLog(bool is_important, string msg)
  {
    ThreadLog(msg);
    ValueDatabase.AddLog(is_important, msg);
  }

  #endregion
  #region Networking

  /// <summary>
  /// UDP port used for discovery; the TCP data port is the next one.
  /// </summary>
  const int VDB_BROADCAST_PORT = 11722;
  // where the scan for services is sent
  public static IPAddress vdb_broadcast_address = IPAddress.Broadcast;
  const int VDB_DATA_PORT = 11723;

  /// <summary>
  /// Every header carries this value; a header with any other version ends the connection.
  /// </summary>
  const int VDB_PROTOCOL_VERSION = 1;

      // message id's
  const int VDB_MESSAGE_KEEP_ALIVE = 0;
  /// <summary>
  /// Ids run from 0 to VDB_NUM_MESSAGE_TYPES - 1, and any id outside that range ends the
  /// connection.
  /// </summary>
  const int VDB_MESSAGE_CHANGED_FILES = 1;
  const int VDB_MESSAGE_RESOURCE_REQUEST = 2;
  const int VDB_MESSAGE_RESOURCE = 3;
  const int VDB_NUM_MESSAGE_TYPES = 4;

  /// <summary>
  /// Idle runs between messages; MsgCallback returns false to disconnect; StopCallback returns true
  /// to end the loop.
  /// </summary>
  delegate void MessageProcessor_Idle(Socket socket);
  delegate bool MessageProcessor_MsgCallback(Socket socket, int msg, int size, byte[] buff);
  delegate bool MessageProcessor_StopCallback();

  /// <summary>
  /// Reads a 12-byte header once that many bytes are available, then collects the payload over as
  /// many passes as it takes, sleeping 100 ms between passes; closing the socket is what ends the
  /// loop early.
  /// </summary>
  static void MessageProcessor(Socket socket, MessageProcessor_StopCallback stop_callback, MessageProcessor_Idle idle, MessageProcessor_MsgCallback msg_callback, bool send_keep_alives)
  {
    socket.SendTimeout = 5000;
    socket.ReceiveTimeout = 5000;

    // Tracks when socket.Available last changed; 15 seconds without a change counts as a dead
    // connection.
    DateTime last_packet = DateTime.Now;

    int available = 0;
    int current_msg = -1;
    int current_size = 0;
    int current_index = 0;

    // thdr holds the header and, after it is read, the payload too, so callbacks must use the size
    // argument: a 5-byte payload lands in the 12-byte header buffer.
    Byte[] thdr = new Byte[12];
    Byte[] keepalive_msg = new Byte[12];
    // A keep-alive is a bare header: version, id 0, size 0.
    BitConverter.GetBytes(IPAddress.HostToNetworkOrder(VDB_PROTOCOL_VERSION)).CopyTo(keepalive_msg, 0);
    BitConverter.GetBytes(IPAddress.HostToNetworkOrder(VDB_MESSAGE_KEEP_ALIVE)).CopyTo(keepalive_msg, 4);
    BitConverter.GetBytes(IPAddress.HostToNetworkOrder(0)).CopyTo(keepalive_msg, 8);

    DateTime keep_alive_sent = DateTime.Now;

    // MESSAGE - header { version, msg, size }

    while (!stop_callback() && socket.Connected)
    {
      bool disconnect = false;

      // record the time of the last packet
      if (available != socket.Available)
      {
        // Any change in the byte count, including a drop after reading, counts as activity.
        last_packet = DateTime.Now;
        available = socket.Available;
      }

      // new message (important to hold the buffer open while we are decoding a message)
      if (current_msg == -1)
      {
        // send keep alive's back when we are asked to
        if (send_keep_alives)
        {
          // Keep-alives and idle callbacks run only between messages, so a half-received payload
          // is never interleaved with other reads.
          TimeSpan t = (DateTime.Now - keep_alive_sent);
          if (t.TotalSeconds > 5)
          {
            socket.Send(keepalive_msg);
            keep_alive_sent = DateTime.Now;
          }
        }

        // let the later process mesages and send messages
        idle(socket);

        // see if we have a message
        if (socket.Available >= 12)
        {
          // A fresh header buffer each time, so a payload from the previous message is never
          // overwritten while a callback might still hold it.
          thdr = new Byte[12];
          socket.Receive(thdr, 0, 12, SocketFlags.None);

          // Header fields are read from network byte order, matching what MessageSend writes.
          int msg_version = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(thdr, 0));
          int msg_id = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(thdr, 4));
          int msg_size = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(thdr, 8));

          if (msg_version != VDB_PROTOCOL_VERSION)
          {
            ThreadLog("Incorrect protocol version");
            VDBLog(true, "Connection error - invalid network message");
            disconnect = true;
          }
          else if (msg_id < 0 || msg_id >= VDB_NUM_MESSAGE_TYPES)
          {
            ThreadLog("Invalid message id");
            VDBLog(true, "Connection error - invalid network message");
            disconnect = true;
          }
          else if (msg_id == VDB_MESSAGE_KEEP_ALIVE)
          {
            // The side that does not send keep-alives echoes them back, which gives the sender the
            // incoming traffic its timeout needs.
            if (msg_size != 0)
            {
              ThreadLog("Keep alive message should always be 0 bytes!");
              VDBLog(true, "Connection error - invalid network message");
              disconnect = true;
            }
            else if (!send_keep_alives)
            {
              // echo back to let them know we are alive
              lock (socket)
              {
                // Locked so the echo cannot interleave with a MessageSend on another thread.
                socket.Send(thdr, 12, SocketFlags.None);
              }
            }
          }
          else if (msg_size < 0)
          {
            ThreadLog("Invalid message size");
            VDBLog(true, "Connection error - invalid network message");
            disconnect = true;
          }
          // we want to hadle messages with no data quickly
          else if (msg_size == 0)
            msg_callback(socket, msg_id, 0, thdr);
          else
          {
            // Payload reading starts on the next pass; the callback for empty messages above
            // ignores its return value.
            current_msg = msg_id;
            current_size = msg_size;
            current_index = 0;
          }
        }
      }
      // receive data
      else
      {
        // Reads no more than this message still needs, so bytes of the next header stay in the
        // socket.
        int remaining = current_size - current_index;
        int rx_size = remaining < socket.Available ? remaining : socket.Available;

        if (rx_size > 0)
        {
          // grow the buffer as the data arrives rather than trusting the header size up front
          if (thdr.Length < current_index + rx_size)
          {
            // The buffer grows to fit received data, at least doubling and never beyond the
            // declared size; for a 100-byte message arriving 30, 50 and 20 bytes at a time it goes
            // 12, 30, 80, 100.
            Byte[] grown = new Byte[Math.Min(current_size, Math.Max(current_index + rx_size, thdr.Length * 2))];
            Buffer.BlockCopy(thdr, 0, grown, 0, current_index);
            thdr = grown;
          }
          socket.Receive(thdr, current_index, rx_size, SocketFlags.None);
          current_index += rx_size;
        }

        // A complete message goes to the callback, and current_msg returns to -1 so the next pass
        // reads a header.
        if (current_index == current_size)
        {
          if (!msg_callback(socket, current_msg, current_size, thdr))
            disconnect = true;
          current_msg = -1;
        }
      }

      // Checked every pass, including mid-payload, so a sender that stalls for 15 seconds is
      // dropped.
      TimeSpan elapsed = (DateTime.Now - last_packet);
      if (elapsed.TotalSeconds > 15)
      {
        ThreadLog("Timeout");
        VDBLog(true, "Connection timed out");
        disconnect = true;
      }

      // Closing makes socket.Connected false, which ends the loop at its next check.
      if (disconnect)
        socket.Close();

      // now we loop and carry on as normal
      Thread.Sleep(100);
    }
  }

  /// <summary>
  /// Writes the header then sz bytes of buff; the lock on the socket keeps messages from different
  /// threads, such as the main thread and a client thread, from interleaving.
  /// </summary>
  static void MessageSend(Socket socket, int msg, int sz, byte[] buff)
  {
    lock (socket)
    {
      Byte[] hdr = new Byte[12];
      BitConverter.GetBytes(IPAddress.HostToNetworkOrder(VDB_PROTOCOL_VERSION)).CopyTo(hdr, 0);
      BitConverter.GetBytes(IPAddress.HostToNetworkOrder(msg)).CopyTo(hdr, 4);
      BitConverter.GetBytes(IPAddress.HostToNetworkOrder(sz)).CopyTo(hdr, 8);

      socket.Send(hdr, 12, SocketFlags.None);
      socket.Send(buff, sz, SocketFlags.None);
    }
  }

#endregion

}
