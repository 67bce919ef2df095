/*
 * Keeps one persistent WebSocket connection to the CalmeTec endpoint taken from project metadata.
 * Awake makes this object the sole instance. If online_services_enabled is set at that moment,
 * Awake also starts a once-per-second loop that opens a connection whenever none exists or the
 * last one has closed. Init attaches the four event handlers before Connect. Any Init failure
 * turns online_services_enabled off, which stops further reconnection attempts. The handlers in
 * this class only log.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Collections;
using HybridWebSocket;
using Newtonsoft.Json;
using System.Linq;


public class ArborWebSocket : MonoBehaviour
{
    /// <summary>
    /// Read in Awake, to decide whether the loop starts at all, and again each second inside the
    /// loop. Every Init failure clears it.
    /// </summary>
    public bool online_services_enabled = false;

    private static ArborWebSocket instance = null;
    private WebSocket ws;


    public void Init(string endpoint_address, WebSocketOpenEventHandler on_open_callback, WebSocketMessageEventHandler on_data_callback, WebSocketErrorEventHandler on_error_callback, WebSocketCloseEventHandler on_close_callback)
    {
        // Refuses to replace a socket that is still open, connecting or closing.
        if(ws != null && ws.GetState() != WebSocketState.Closed)
        {
            ArborDebug.LogError("[ArborWebSocket.Init] Existing websocket isn't closed. Please close the websocket using ArborWebSocket.Close() before initializing a new one.");
            online_services_enabled = false;
            return;
        }

        if(endpoint_address == null || endpoint_address.Trim() == "")
        {
            ArborDebug.LogError("[ArborWebSocket.Init] Failed to determine CalmeTec endpoint address.");
            online_services_enabled = false;
            return;
        }

        try
        {
            ws = WebSocketFactory.CreateInstance(endpoint_address);        
        }
        catch(System.Exception exc)
        {
            ArborDebug.LogError("[ArborWebSocket.Init] Issue with endpoint [" + endpoint_address + "] " + exc.Message);
            online_services_enabled = false;
            return;
        }

        // The handlers are attached before Connect, so they are in place for the events that
        // Connect raises.
        ws.OnOpen += on_open_callback;
        ws.OnMessage += on_data_callback;
        ws.OnError += on_error_callback;
        ws.OnClose += on_close_callback;
        ws.Connect();
    }

    public void Close()
    {
        if(ws != null)
        {
            // A socket in any other state is left alone and ws is not cleared, so IsInitialized
            // stays true.
            if(ws.GetState() == WebSocketState.Open || ws.GetState() == WebSocketState.Connecting)
            {
                ws.Close();
                ws = null;
            }
        }
    }

    /// <summary>
    /// Static access through the surviving instance. With no instance or no socket it reports
    /// Closed.
    /// </summary>
    public static WebSocketState GetWebsocketState()
    {
        if(instance == null || instance.ws == null)
        {
            return WebSocketState.Closed;
        }

        return instance.ws.GetState();
    }

    /// <summary>
    /// True for any created socket, including one that has since closed.
    /// </summary>
    public bool IsInitialized()
    {
        return ws != null;
    }

    void OnDestroy()
    {
        if(instance == this)
        {
            ArborDebug.Log("WS : DESTROYING SELF");
        }

        // Only an open socket is closed on destroy.
        if(ws != null && ws.GetState() == WebSocketState.Open)
        {
            ws.Close();
        }
    }

    void Awake()
    {
        if(instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            instance = this;
        }

        ArborGameObject.DontDestroyOnLoad(this.gameObject);

        if(online_services_enabled)
        {
            StartCoroutine(BeginOnlineServices());
        }
    }


    /// <summary>
    /// Never exits. It only skips work while services are off or the config is not ready.
    /// </summary>
    private IEnumerator BeginOnlineServices()
    {
        ArborDebug.Log("WS : Beginning online services!");
        while(true)
        {
            yield return new WaitForSeconds(1);

            if(online_services_enabled)
            {
                if(ArborConfig.IsInitialized())
                {
                    // A missing or closed socket is replaced by a fresh Init; this is the
                    // reconnect path.
                    if(ws == null ||  ws.GetState() == WebSocketState.Closed)
                    {
                        ArborDebug.Log("ADDRESS : " + GetEndpointAddress());
                        Init( GetEndpointAddress(), _WebSocketOpened, _WebSocketMessageReceived, _WebSocketError, _WebSocketClosed);
                    }
                }
            }
        }
    }

    private string GetEndpointAddress()
    {
        string endpoint_address = ArborConfig.GetMetadataStringOfProject("calmetec_endpoint");
        if(!endpoint_address.Contains("wss://") && endpoint_address.Trim().Length > 0)
        {
            endpoint_address = "wss://" + endpoint_address;
        }

        return endpoint_address;
    }


    private void _WebSocketOpened()
    {
        ArborDebug.Log("WS : OPENED!");
    }

    private void _WebSocketMessageReceived(byte[] data)
    {
        // Incoming frames are decoded as UTF-8 for the log.
        var msg = System.Text.Encoding.UTF8.GetString(data);
        ArborDebug.Log("WS : MSG [" + msg + "]");
    }

    private void _WebSocketError(string error_message)
    {
        ArborDebug.Log("WS : ERROR [" + error_message + "]");
    }

    private void _WebSocketClosed(WebSocketCloseCode closeCode)
    {
        ArborDebug.Log("WS : CLOSED [" + closeCode + "]");
    }

}
