// Stand-in for the Photon cloud (a game server that is not rebuilt): a relay of rooms between the game's clients over
// loopback, one JSON object a line (the client side is stubs/ThirdParty/Photon).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace ToaServer
{
    /// <summary>
    /// A client's first line joins a room: {"k":"join","room":R}. It gets {"k":"joined","actor":N,"master":M}, then
    /// the room's buffered messages; the others get {"k":"enter","actor":N}. Every later line gets "from" = its actor
    /// and goes to the others ("to":"others") or the master client ("to":"master"); "b":true keeps it for later
    /// joiners until {"k":"destroy","v":V} drops that view's messages. When a client leaves (its connection closes)
    /// the others get {"k":"left","actor":N,"master":M} and the messages of its own views (ids N*100000+..) go.
    /// The master client is the lowest actor number in the room.
    /// </summary>
    internal class PhotonRelay : Listener
    {
        private class Member
        {
            public int Actor;
            public StreamWriter Writer;
        }

        private class Room
        {
            public readonly List<Member> Members = new List<Member>();
            public readonly List<JsonObject> Buffered = new List<JsonObject>();
            public int LastActor;

            public int Master
            {
                get { return Members.Count > 0 ? Members.Min(m => m.Actor) : 0; }
            }
        }

        private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

        public PhotonRelay(Server server) : base(server)
        {
        }

        protected override void Serve(TcpClient client)
        {
            Room room = null;
            Member me = null;
            string name = null;
            try
            {
                client.NoDelay = true;
                var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
                var join = JsonNode.Parse(reader.ReadLine() ?? "{}") as JsonObject;
                name = (string)join["room"];
                lock (rooms)
                {
                    if (!rooms.TryGetValue(name, out room))
                    {
                        rooms[name] = room = new Room();
                    }
                    me = new Member { Actor = ++room.LastActor, Writer = writer };
                    room.Members.Add(me);
                    Write(me, new JsonObject { ["k"] = "joined", ["actor"] = me.Actor, ["master"] = room.Master });
                    room.Buffered.ForEach(m => Write(me, m));
                    Broadcast(room, me, new JsonObject { ["k"] = "enter", ["actor"] = me.Actor });
                }
                Server.Log("Photon: actor {0} joined room {1}", me.Actor, name);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var message = (JsonObject)JsonNode.Parse(line);
                    message["from"] = me.Actor;
                    lock (rooms)
                    {
                        if ((string)message["k"] == "destroy")
                        {
                            room.Buffered.RemoveAll(m => (int?)m["v"] == (int?)message["v"]);
                        }
                        if ((bool?)message["b"] == true)
                        {
                            room.Buffered.Add(message);
                        }
                        if ((string)message["to"] == "master")
                        {
                            room.Members.Where(m => m.Actor == room.Master).ToList().ForEach(m => Write(m, message));
                        }
                        else
                        {
                            Broadcast(room, me, message);
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is System.Text.Json.JsonException)
            {
                Server.Log("Photon: a client left: {0}", e.Message);
            }
            finally
            {
                client.Close();
                Leave(name, room, me);
            }
        }

        private void Leave(string name, Room room, Member me)
        {
            if (me == null)
            {
                return;
            }
            lock (rooms)
            {
                room.Members.Remove(me);
                room.Buffered.RemoveAll(m => (int?)m["v"] / 100000 == me.Actor);
                if (room.Members.Count == 0)
                {
                    rooms.Remove(name);
                }
                Broadcast(room, me, new JsonObject { ["k"] = "left", ["actor"] = me.Actor, ["master"] = room.Master });
            }
            Server.Log("Photon: actor {0} left room {1}", me.Actor, name);
        }

        private static void Broadcast(Room room, Member sender, JsonObject message)
        {
            room.Members.Where(m => m != sender).ToList().ForEach(m => Write(m, message));
        }

        private static void Write(Member member, JsonObject message)
        {
            try
            {
                member.Writer.WriteLine(message.ToJsonString());
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // Its own connection's end removes it.
            }
        }
    }
}
