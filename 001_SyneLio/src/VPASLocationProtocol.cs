/*
 * Defines a server response as a success-or-failure kind, plus text and raw bytes.
 */
using System;

public enum ServerCallbackType
{
    Successful,
    Failed,
}

public struct ServerCallback
{
    public ServerCallbackType CallbackType;
    public String Content;
    public byte[] Data;
}
