namespace EVLETEC.Wonderland.Networking.NativeWebSocket
{
    // Based on https://developer.mozilla.org/en-US/docs/Web/API/CloseEvent#Status_codes
    public enum WebSocketCloseCode
    {
        // This is our way of knowing in the C# that the close code is 'unset'
        // Only used in WebSocketCloseEventHandler in the C#
        NotSet = 0,

        // 1000 indicates a normal closure, meaning that the purpose for which the connection was established has been fulfilled.
        Normal = 1000,
        // 1001 indicates that an endpoint is "going away", such as a server going down or a browser having navigated away from a page.
        Away = 1001,
        // 1002 indicates that an endpoint is terminating the connection due to a protocol error.
        ProtocolError = 1002,
        // 1003 indicates that an endpoint is terminating the connection because it has received a type of data it cannot accept 
        // (e.g., an endpoint that understands only text data MAY send this if it receives a binary message).
        UnsupportedData = 1003,
        // Reserved. The specific meaning might be defined in the future.
        Undefined = 1004,
        // 1005 is a reserved value and MUST NOT be set as a status code in a Close control frame by an endpoint.
        // It is designated for use in applications expecting a status code to indicate that no status code was actually present.
        NoStatus = 1005,
        // 1006 is a reserved value and MUST NOT be set as a status code in a Close control frame by an endpoint. 
        // It is designated for use in applications expecting a status code to indicate that the connection was closed abnormally, e.g., without sending or receiving a Close control frame.
        Abnormal = 1006,
        // 1007 indicates that an endpoint is terminating the connection because it has received data within a message that was not consistent with the type of the message (e.g., non-UTF-8 [http://tools.ietf.org/html/rfc3629] data within a text message).
        InvalidData = 1007,
        // 1008 indicates that an endpoint is terminating the connection because it has received a message that violates its policy. 
        // This is a generic status code, used when codes 1003 and 1009 are not suitable.
        PolicyViolation = 1008,
        // 1009 indicates that an endpoint is terminating the connection because it has received a message that is too big for it to process.
        TooBig = 1009,
        // 1010 indicates that an endpoint (client) is terminating the connection because it has expected the server to negotiate one or more extension, but the server didn't return them in the response message of the WebSocket handshake. 
        // The list of extensions that are needed SHOULD appear in the /reason/ part of the Close frame. Note that this status code is not used by the server, because it can fail the WebSocket handshake instead.
        MandatoryExtension = 1010,
        // 1011 indicates that a server is terminating the connection because it encountered an unexpected condition that prevented it from fulfilling the request.
        ServerError = 1011,
        // 1015 is a reserved value and MUST NOT be set as a status code in a Close control frame by an endpoint. 
        // It is designated for use in applications expecting a status code to indicate that the connection was closed due to a failure to perform a TLS handshake (e.g., the server certificate can't be verified).
        TlsHandshakeFailure = 1015
    }

}
