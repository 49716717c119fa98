// Plain stand-in for the Photon client and its server: only the members the plugin calls. Nothing
// goes over a network. RaiseEvent keeps what was sent for the host to read, and Receive hands an
// event from another player to the registered callback targets, as the server would.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code { get; set; }
        public int Sender { get; set; }
        public object CustomData { get; set; }
    }

    public struct SendOptions
    {
        public bool Reliability;
    }
}

namespace Photon.Realtime
{
    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    public enum ReceiverGroup { Others, All, MasterClient }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public class Player
    {
        public int ActorNumber { get; set; }
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        private static readonly List<IOnEventCallback> _targets = new List<IOnEventCallback>();

        /// <summary>Set by the host to join or leave a room.</summary>
        public static bool InRoom { get; set; }
        public static Player LocalPlayer { get; } = new Player { ActorNumber = 1 };

        /// <summary>Every event raised in a room, in order.</summary>
        public static readonly List<(byte code, object content, RaiseEventOptions options, SendOptions sendOptions)> Sent =
            new List<(byte, object, RaiseEventOptions, SendOptions)>();

        public static void AddCallbackTarget(object target)
        {
            if (target is IOnEventCallback cb && !_targets.Contains(cb)) _targets.Add(cb);
        }

        public static void RemoveCallbackTarget(object target)
        {
            if (target is IOnEventCallback cb) _targets.Remove(cb);
        }

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom) return false;
            Sent.Add((eventCode, eventContent, raiseEventOptions, sendOptions));
            return true;
        }

        /// <summary>Delivers an event raised by another player.</summary>
        public static void Receive(EventData photonEvent)
        {
            foreach (IOnEventCallback target in _targets.ToArray()) target.OnEvent(photonEvent);
        }
    }

    public class PhotonView : MonoBehaviour
    {
        public bool IsMine { get; set; }
    }
}
