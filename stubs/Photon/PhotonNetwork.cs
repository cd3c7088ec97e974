// Stand-in for the Photon networking SDK's calls made by the login screen. There is no Photon
// server here: ConnectUsingSettings connects at once, and there are no rooms.
using System.Collections;

public enum ConnectionState { Disconnected, Connecting, Connected }

public class RoomInfo
{
    public Hashtable customProperties = new Hashtable();
}

public static class PhotonNetwork
{
    public static string playerName = string.Empty;

    public static bool connected { get { return connectionState == ConnectionState.Connected; } }

    public static ConnectionState connectionState { get; private set; }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        connectionState = ConnectionState.Connected;
        return true;
    }

    public static RoomInfo[] GetRoomList()
    {
        return new RoomInfo[0];
    }
}
