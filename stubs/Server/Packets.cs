// Stand-in for the game server: the server-to-client packets, in the layouts the game's message readers use.
using System;
using System.IO;
using System.Text;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Server
{
    /// <summary>
    /// Reliable packet: byte 0x01, byte count (1), ushort code, payload. Unreliable packet: byte
    /// 0x00, int32 order tick, byte count (1), ushort code, payload. Little-endian BinaryWriter
    /// values; strings length-prefixed UTF-8; bools one byte; a Point three floats X, Y, Z.
    /// </summary>
    public static class Packets
    {
        /// <summary>
        /// A mercenary as MercenaryIn, GameStart and MercenaryUpdate describe it.
        /// </summary>
        public class Mercenary
        {
            public int Id;
            public uint Level;
            public byte Team;
            public string ClassId;
            public string Name;
            public Point Position;
            public float Angle;
            public Point Speed;
            public float Energy;
            public int WeaponId;
            public int SpecialWeaponId;
        }

        public static byte[] Reliable(ServerMessageCode code, Action<BinaryWriter> write = null)
        {
            return Build(writer => writer.Write((byte)0x01), code, write);
        }

        public static byte[] Unreliable(int orderTick, ServerMessageCode code, Action<BinaryWriter> write = null)
        {
            return Build(writer => { writer.Write((byte)0x00); writer.Write(orderTick); }, code, write);
        }

        private static byte[] Build(Action<BinaryWriter> header, ServerMessageCode code, Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                header(writer);
                writer.Write((byte)1);
                writer.Write((ushort)code);
                write?.Invoke(writer);
            }
            return stream.ToArray();
        }

        private static void Write(BinaryWriter writer, Point point)
        {
            writer.Write(point.X);
            writer.Write(point.Y);
            writer.Write(point.Z);
        }

        /// <summary>
        /// Entity info, as GameController.ProcessEntityInfo reads it: float angle, Point position,
        /// Point speed, float target linear speed.
        /// </summary>
        private static void WriteEntityInfo(BinaryWriter writer, Mercenary mercenary)
        {
            writer.Write(mercenary.Angle);
            Write(writer, mercenary.Position);
            Write(writer, mercenary.Speed);
            writer.Write(mercenary.Speed.ModuleXZ());
        }

        public static byte[] HandshakeToken(string token) => Reliable(ServerMessageCode.HandshakeToken, w => w.Write(token));

        public static byte[] HandshakeResult(bool udpSupported) => Reliable(ServerMessageCode.HandshakeResult, w => w.Write(udpSupported));

        public static byte[] AuthResult(bool authenticated) => Reliable(ServerMessageCode.AuthResult, w => w.Write(authenticated));

        public static byte[] Pong() => Reliable(ServerMessageCode.Pong);

        public static byte[] LevelInfo(string arenaId, string matchmakingMap, string gameMap) => Reliable(ServerMessageCode.LevelInfo, w =>
        {
            w.Write(arenaId);
            w.Write(matchmakingMap);
            w.Write(gameMap);
        });

        public static byte[] GameInfo(byte teamCount, byte mercenaryCount, int userMercenaryId) => Reliable(ServerMessageCode.GameInfo, w =>
        {
            w.Write(teamCount);
            w.Write(mercenaryCount);
            w.Write(userMercenaryId);
        });

        /// <summary>
        /// int32 id, uint32 level, byte team, string class id, string display name, entity info,
        /// float energy, float max energy, float weapon energy, float special weapon energy, int32
        /// weapon id, int32 special weapon id, bool rollback disabled.
        /// </summary>
        public static byte[] MercenaryIn(Mercenary mercenary) => Reliable(ServerMessageCode.MercenaryIn, w =>
        {
            w.Write(mercenary.Id);
            w.Write(mercenary.Level);
            w.Write(mercenary.Team);
            w.Write(mercenary.ClassId);
            w.Write(mercenary.Name);
            WriteEntityInfo(w, mercenary);
            w.Write(mercenary.Energy);
            w.Write(mercenary.Energy);
            w.Write(1f);
            w.Write(0f);
            w.Write(mercenary.WeaponId);
            w.Write(mercenary.SpecialWeaponId);
            w.Write(true);
        });

        /// <summary>
        /// bool invert, byte start countdown seconds, then for a Survival player the deploy path:
        /// Point origin, Point target, float radius, float deploy time.
        /// </summary>
        public static byte[] MatchmakingComplete(byte startSeconds, bool withDeployPath, Point origin, Point target, float radius, float deployTime) => Reliable(ServerMessageCode.MatchmakingComplete, w =>
        {
            w.Write(false);
            w.Write(startSeconds);
            if (withDeployPath)
            {
                Write(w, origin);
                Write(w, target);
                w.Write(radius);
                w.Write(deployTime);
            }
        });

        /// <summary>
        /// byte seconds remaining, then per mercenary (in MercenaryIn order) int32 id, Point
        /// position, float angle.
        /// </summary>
        public static byte[] GameStart(byte secondsRemaining, Mercenary[] mercenaries) => Reliable(ServerMessageCode.GameStart, w =>
        {
            w.Write(secondsRemaining);
            foreach (Mercenary mercenary in mercenaries)
            {
                w.Write(mercenary.Id);
                Write(w, mercenary.Position);
                w.Write(mercenary.Angle);
            }
        });

        public static byte[] GameResume() => Reliable(ServerMessageCode.GameResume);

        /// <summary>
        /// int32 id, entity info, float energy, float max energy, float weapon energy, float special
        /// weapon energy, float fixed forward speed.
        /// </summary>
        public static byte[] MercenaryUpdate(int orderTick, Mercenary mercenary) => Unreliable(orderTick, ServerMessageCode.MercenaryUpdate, w =>
        {
            w.Write(mercenary.Id);
            WriteEntityInfo(w, mercenary);
            w.Write(mercenary.Energy);
            w.Write(mercenary.Energy);
            w.Write(1f);
            w.Write(0f);
            w.Write(0f);
        });

        public static byte[] SupplyTeamItemCountUpdate(byte team, byte count, byte target) => Reliable(ServerMessageCode.SupplyTeamItemCountUpdate, w =>
        {
            w.Write(team);
            w.Write(count);
            w.Write(target);
        });

        public static byte[] DeploymentPosition(int mercenaryId, Point position) => Reliable(ServerMessageCode.DeploymentPosition, w =>
        {
            w.Write(mercenaryId);
            Write(w, position);
        });

        /// <summary>
        /// bool success, string GameResultResponse JSON, string UserBetResultResponseData JSON
        /// (empty: no bet), byte winner team (255 none), float game seconds.
        /// </summary>
        public static byte[] GameEnd(string resultJson, string betJson, byte winnerTeam, float seconds) => Reliable(ServerMessageCode.GameEnd, w =>
        {
            w.Write(true);
            w.Write(resultJson);
            w.Write(betJson);
            w.Write(winnerTeam);
            w.Write(seconds);
        });
    }
}
