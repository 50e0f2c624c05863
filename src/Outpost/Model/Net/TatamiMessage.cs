using System.IO;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    /// <summary>
    /// Builds the client-to-server messages. Each one is a reliable batch of a single message, in
    /// the layout the client itself reads: byte 0x01, byte count (1), ushort code, then the payload
    /// written with BinaryWriter (little-endian; strings length-prefixed UTF-8; bools one byte;
    /// points as three floats X, Y, Z).
    /// </summary>
    public static class TatamiMessage
    {
        public static byte[] GetPingMessage()
        {
            return GetMessageBytes(Create(ClientMessageCode.Ping));
        }

        public static byte[] GetPongMessage()
        {
            return GetMessageBytes(Create(ClientMessageCode.Pong));
        }

        public static byte[] GetReadyMessage()
        {
            return GetMessageBytes(Create(ClientMessageCode.Ready));
        }

        /// <summary>
        /// control: 1 left button, 2 right button; state: 1 down, 2 up.
        /// </summary>
        public static byte[] GetUserControlUpdateMessage(byte control, byte state)
        {
            BinaryWriter writer = Create(ClientMessageCode.UserControlUpdate);
            writer.Write(control);
            writer.Write(state);
            return GetMessageBytes(writer);
        }

        public static byte[] GetAuthRequestMessage(int userId, string token)
        {
            BinaryWriter writer = Create(ClientMessageCode.AuthRequest);
            writer.Write(userId);
            writer.Write(token);
            return GetMessageBytes(writer);
        }

        /// <summary>
        /// Observers and ghosts send no class; it goes out as an empty string.
        /// </summary>
        public static byte[] GetMatchmakingRequestMessage(GameMode gameMode, GameUserMode gameUserMode, string classId)
        {
            BinaryWriter writer = Create(ClientMessageCode.MatchmakingRequest);
            writer.Write((byte) gameMode);
            writer.Write((byte) gameUserMode);
            writer.Write(classId ?? string.Empty);
            return GetMessageBytes(writer);
        }

        /// <summary>
        /// angle: a turn in 256 steps; forward: 0 or 255.
        /// </summary>
        public static byte[] GetUserJoystickControlUpdateMessage(byte control, byte state, byte angle, byte forward)
        {
            BinaryWriter writer = Create(ClientMessageCode.UserJoystickControlUpdate);
            writer.Write(control);
            writer.Write(state);
            writer.Write(angle);
            writer.Write(forward);
            return GetMessageBytes(writer);
        }

        public static byte[] GetUserInputFireUpdateMessage(bool special, Point position)
        {
            BinaryWriter writer = Create(ClientMessageCode.UserInputFireUpdate);
            writer.Write(special);
            WritePoint(writer, position);
            return GetMessageBytes(writer);
        }

        public static byte[] GetUserInputFireMessage(bool special, Point position)
        {
            BinaryWriter writer = Create(ClientMessageCode.UserInputFire);
            writer.Write(special);
            WritePoint(writer, position);
            return GetMessageBytes(writer);
        }

        public static byte[] GetCameraTargetPositionMessage(float x, float z)
        {
            BinaryWriter writer = Create(ClientMessageCode.CameraTargetPosition);
            writer.Write(x);
            writer.Write(z);
            return GetMessageBytes(writer);
        }

        public static byte[] GetDeploymentPositionMessage(Point position)
        {
            BinaryWriter writer = Create(ClientMessageCode.DeploymentPosition);
            WritePoint(writer, position);
            return GetMessageBytes(writer);
        }

        public static byte[] GetDeathBetMessage(int mercenaryId)
        {
            BinaryWriter writer = Create(ClientMessageCode.DeathBet);
            writer.Write(mercenaryId);
            return GetMessageBytes(writer);
        }

        public static byte[] GetTeamBetMessage(byte teamIndex)
        {
            BinaryWriter writer = Create(ClientMessageCode.TeamBet);
            writer.Write(teamIndex);
            return GetMessageBytes(writer);
        }

        private static BinaryWriter Create(ClientMessageCode code)
        {
            // 0x01 0x01 code: a reliable batch holding one message.
            return NetworkMessage.CreateMessage((ushort) code);
        }

        private static void WritePoint(BinaryWriter writer, Point point)
        {
            writer.Write(point.X);
            writer.Write(point.Y);
            writer.Write(point.Z);
        }

        private static byte[] GetMessageBytes(BinaryWriter writer)
        {
            byte[] bytes = NetworkMessage.GetMessageBytes(writer);
            writer.Dispose();
            return bytes;
        }
    }
}
