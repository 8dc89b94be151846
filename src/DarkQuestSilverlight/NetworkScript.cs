using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Windows;
using CyroRix;
using DarkQuestSilverlight.Controls;
using UnityEngine;


namespace DarkQuestSilverlight
{
    /// <summary>
    /// One entry per player slot. The slot position in Players equals PlayerIndex.
    /// </summary>
    public class GamePlayer
    {
        public string IOSPlayerId;
        public byte PlayerIndex; // 0 - 3 mainly used for class combinations but also for knowing IOS participants
        public byte SelectedHeroIndex; // index of the hero class / this is the options of multiplayerheros allowed in game
        /// <summary>
        /// Stays byte.MaxValue until a hero is chosen, so an unselected player never matches a real
        /// hero index.
        /// </summary>
        public int CharacterUid;
        public MapObject MapObject;
        public string Team;
        /// <summary>
        /// Set from timeElapsedStart whenever this player sends an action.
        /// </summary>
        public float TimeLastMessageActionReceived;
        public bool HasDisconnected;
        public int TimesAutoPlayUsed;
        public bool HasSelectedHero;
    }

    /// <summary>
    /// Shared packet processing for all transports. Subclasses only move bytes. Packets is filled
    /// from other threads and drained in Update, both under LockObject.
    /// </summary>
    public abstract class NetworkScript
    {
        public string GameCenterIOSMyPlayerId;
        private float AliveBeepTimer = 0.0f;
        public bool HasSentFindGame;
        public GamePlayer MyPlayer;
        public int RandomInstanceNumber;
        public float LastTimeSendPacketTimer;

        public object LockObject = new Object();
        public PacketWriter Writer = new PacketWriter();
        public PacketReader Reader = new PacketReader();
        public List<PacketData> Packets = new List<PacketData>();
        public List<GamePlayer> Players = new List<GamePlayer>();
        /// <summary>
        /// The low 31 bits of the clock ticks keep the seed non-negative. A start packet replaces
        /// both seeds with the received values.
        /// </summary>
        public int RandomGeneratorId = (int)(DateTime.Now.Ticks & 0x7FFFFFFF);
        public int LevelGeneratorId = (int)(DateTime.Now.Ticks & 0x7FFFFFFF);
        /// <summary>
        /// Packets for another turn are held here and put back into Packets at the end of Update,
        /// so they are retried on every frame until the turns match.
        /// </summary>
        protected List<PacketData> RedoPackets = new List<PacketData>();

        public NetworkScript()
        {
            RandomInstanceNumber = AppHelpers.Random.Next();
        }

        /// <summary>
        /// Disconnected players are skipped. With no active players this returns true, since 0
        /// &gt;= 0.
        /// </summary>
        public bool HaveAllPlayersSelectedHero()
        {
            int playersHaveSelected = 0;
            int playersAvailable = 0;

            for(int i = 0; i < Players.Count; i++)
            {
                if(Players[i].HasDisconnected)
                    continue;

                playersAvailable++;

                if(Players[i].HasSelectedHero)
                    playersHaveSelected++;
            }

            if(playersHaveSelected >= playersAvailable)
                return true;
            else
                return false;
        }

        // must be locked
        public bool IsHeroAvailableToSelect(byte heroIndex)
        {
            // Only players flagged HasSelectedHero reserve an index.
            for(int i = 0; i < Players.Count; i++)
            {
                if(Players[i].HasSelectedHero && Players[i].SelectedHeroIndex == heroIndex)
                    return false;
            }

            return true;
        }

        private bool IsPlayerIndexInRange(int playerIndex)
        {
            return playerIndex >= 0 && playerIndex < Players.Count;
        }

//> Classes methods

        public void Update(float timeElapsed, float timeElapsedStart)
        {
            // The lock is held for the whole frame, so receive callbacks wait instead of changing
            // Packets mid-loop.
            lock(LockObject)
            {
                // A keep-alive goes out once per 5 seconds of accumulated time.
                AliveBeepTimer += timeElapsed;

                if(AliveBeepTimer >= 5.0f)
                {
                    AliveBeepTimer = 0.0f;
                    ExchangeAliveBeep();
                }

                // we are exiting the app at this point so stop processing
                if(App.Singleton.MainPage.MainMenuControl.MenuState == MainMenuStatusId.DisconnectAndCloseNetwork)
                {
                    // Queued packets are dropped and RedoPackets is left untouched, since no turn
                    // will be played.
                    Packets.Clear();
                    return;
                }

                RedoPackets.Clear();

                //> Force sync player game state for multiplayer
                if(AppData.Session != null &&
                   AppData.Session.SessionModeId == GameSessionModeId.Multiplayer &&
                   (AppData.Session.State == InGameStateId.None || AppData.Session.State == InGameStateId.AzkallorInterventionRollSkull))
                {
                    // A dead, exited or missing own hero sends nothing automatically.
                    if(MyPlayer == null || MyPlayer.MapObject == null || MyPlayer.MapObject.IsDead || MyPlayer.MapObject.IsExitedDungeon)
                    {
                    }
                    else if(MyPlayer != null && !MyPlayer.HasSelectedHero)
                    {
                        // The CustomServer and iOS Send both reset LastTimeSendPacketTimer, as do
                        // incoming start and end-turn packets. It therefore measures idle time
                        // since the last exchange.
                        LastTimeSendPacketTimer += timeElapsed;

                        float timeToSend = 50.0f;

                        // After 50 idle seconds a hero is picked for the player: the first index
                        // nobody holds, or 0 if all are taken.
                        if(LastTimeSendPacketTimer >= timeToSend)
                        {
                            // find available hero to select
                            byte heroIndexToSelect = 0;

                            for(int f = 0; f < App.Singleton.MainPage.GameControl.MultiplayerHeroDefs.Length; f++)
                            {
                                if(IsHeroAvailableToSelect((byte)f))
                                {
                                    heroIndexToSelect = (byte)f;
                                    break;
                                }
                            }

                            AppData.NetworkScript.Writer.Begin(PacketId.SelectHero);
                            AppData.NetworkScript.Writer.Write(AppData.NetworkScript.MyPlayer.PlayerIndex);
                            AppData.NetworkScript.Writer.Write(heroIndexToSelect);
                            AppData.NetworkScript.Writer.End();
                            AppData.NetworkScript.Send();
                        }
                    }
                    // make sure all players have selected hero before update hero actions
                    else if((AppSupportFunctions.IsMultiplayerHeroTurnForPlayerIndex(MyPlayer.PlayerIndex) ||
                             AppSupportFunctions.IsMultiplayerHeroSummonedForSkullofFate(MyPlayer.PlayerIndex)) &&
                            HaveAllPlayersSelectedHero())
                    {
                        LastTimeSendPacketTimer += timeElapsed;

                        float timeToSend = 20.0f;

                        if(LastTimeSendPacketTimer >= timeToSend)
                        {
                            if(AppData.Session.State == InGameStateId.None)
                            {
                                // The turn is ended locally before the packet goes out. Receivers
                                // compare the sent Turn with their own Turn, so peers still on an
                                // earlier turn keep the packet in RedoPackets.
                                AppFunctionsManager.EndofTurn(0.0f);

                                AppData.NetworkScript.Writer.Begin(PacketId.PlayerEndTurn);
                                AppData.NetworkScript.Writer.Write(AppData.NetworkScript.MyPlayer.PlayerIndex);
                                AppData.NetworkScript.Writer.Write(AppData.Session.HeroTurnRef.UniqueNetworkUid);
                                AppData.NetworkScript.Writer.Write(AppData.Session.Turn);
                                AppData.NetworkScript.Writer.End();
                                AppData.NetworkScript.Send();
                            }
                            else if(AppData.Session.State == InGameStateId.AzkallorInterventionRollSkull &&
                                    AppSupportFunctions.IsMultiplayerHeroSummonedForSkullofFate(MyPlayer.PlayerIndex))
                            {
                                // Rolled locally first, then announced with the same turn check as
                                // an end of turn.
                                AppFunctionsManager.RollSkull();
                                AppData.NetworkScript.Writer.Begin(PacketId.RollSkull);
                                AppData.NetworkScript.Writer.Write(AppData.NetworkScript.MyPlayer.PlayerIndex);
                                AppData.NetworkScript.Writer.Write(AppData.Session.HeroTurnRef.UniqueNetworkUid);
                                AppData.NetworkScript.Writer.Write(AppData.Session.Turn);
                                AppData.NetworkScript.Writer.End();
                                AppData.NetworkScript.Send();
                            }
                        }
                    }
                }

                for(int i = 0; i < Packets.Count; i++)
                {
                    // Every frame begins with its Int32 length, so reading restarts at 0 and skips
                    // those four bytes.
                    Reader.BufferIndex = 0;
                    Reader.Data = Packets[i].Bytes;
                    Reader.ReadInt(); // length
                    PacketId packetId = Reader.ReadPacketId();

                    // Fields below are read in wire order. Every field is read before any range
                    // check, so a rejected packet still ends with the reader past its data.
                    Debug.Log(packetId.ToString());

                    switch(packetId)
                    {
                        case PacketId.ConnectedAccepted:
                            App.Singleton.MainPage.MainMenuControl.MenuState = MainMenuStatusId.ConnectionAccepted;
                            break;

                        case PacketId.AliveBeep:
                            // For CustomServer
                            break;

                        case PacketId.LoginReply:
                            NetFunctionResultId loginResult = Reader.ReadFunctionResultId();

                            if(loginResult == NetFunctionResultId.Succesfull)
                            {
                                App.Singleton.MainPage.MainMenuControl.MenuState = MainMenuStatusId.LoginAccepted;
                            }
                            else
                            {
                            }
                            break;

                        case PacketId.StartGameIOS:
                            LastTimeSendPacketTimer = 0.0f;
                            // The seeds from the start packet replace the local ones, so
                            // generation follows the received values.
                            RandomGeneratorId = Reader.ReadInt();
                            LevelGeneratorId = Reader.ReadInt();
                            byte numberOfPlayerSlots = Reader.ReadByte();
                            Players.Clear();

                            for(int h = 0; h < numberOfPlayerSlots; h++)
                            {
                                GamePlayer player = new GamePlayer();

                                Players.Add(player);
                                player.PlayerIndex = (byte)h;
                                player.IOSPlayerId = Reader.ReadString();
                                player.SelectedHeroIndex = byte.MaxValue;

                                // The own slot is found by matching the platform player id. If
                                // nothing matches, MyPlayer keeps its value, which is null after
                                // FindGame.
                                if(player.IOSPlayerId == GameCenterIOSMyPlayerId)
                                {
                                    MyPlayer = Players[h];
                                }
                            }

                            App.Singleton.MainPage.TurntoBlack(4.0f);
                            PresentationData.State = PresentationStateId.FadeoutLoadXmlGameMultiplayer;
                            break;

                        case PacketId.StartGame:
                            LastTimeSendPacketTimer = 0.0f;
                            // The session id must be read to keep the following fields aligned.
                            uint sessionUid = Reader.ReadUInt();
                            RandomGeneratorId = Reader.ReadInt();
                            LevelGeneratorId = Reader.ReadInt();
                            numberOfPlayerSlots = Reader.ReadByte();
                            byte myPlayerIndex = Reader.ReadByte();
                            Players.Clear();

                            for(int h = 0; h < numberOfPlayerSlots; h++)
                            {
                                GamePlayer player = new GamePlayer();

                                Players.Add(player);
                                player.PlayerIndex = (byte)h;
                                player.SelectedHeroIndex = byte.MaxValue;
                            }

                            // An out-of-range own index leaves the rebuilt player list in place
                            // but starts no game.
                            if(!IsPlayerIndexInRange(myPlayerIndex))
                                break;

                            MyPlayer = Players[myPlayerIndex];

                            App.Singleton.MainPage.TurntoBlack(4.0f);
                            PresentationData.State = PresentationStateId.FadeoutLoadXmlGameMultiplayer;
                            break;

                        case PacketId.ChangeCharacter:
                            byte newPlayerIndex = Reader.ReadByte();

                            if(!IsPlayerIndexInRange(newPlayerIndex))
                                break;

                            AppSupportFunctions.ChangeCharacterForPlayerDynamically(newPlayerIndex, null);
                            Players[newPlayerIndex].TimeLastMessageActionReceived = timeElapsedStart;
                            break;

                        case PacketId.RollSkull:
                            byte playerIndexRollSkull = Reader.ReadByte();
                            uint heroTurnRollSkullUniqueNetworkUid = Reader.ReadUInt();
                            int turnRollSkull = Reader.ReadInt();

                            if(!IsPlayerIndexInRange(playerIndexRollSkull))
                                break;

                            Players[playerIndexRollSkull].TimeLastMessageActionReceived = timeElapsedStart;

                            if(turnRollSkull != AppData.Session.Turn)
                            {
                                // The whole raw packet is queued again and re-parsed from the
                                // start on a later frame.
                                RedoPackets.Add(Packets[i]);
                            }
                            else if(AppSupportFunctions.IsMultiplayerHeroSummonedForSkullofFate(playerIndexRollSkull))
                            {
                                AppFunctionsManager.RollSkull();
                            }
                            else
                            {
                            }
                            break;


                        case PacketId.OnPlayerIssuedCommand:
                            byte playerIndex = Reader.ReadByte();
                            int x = Reader.ReadInt();
                            int y = Reader.ReadInt();
                            uint heroTurnUniqueNetworkUid = Reader.ReadUInt();
                            int turn = Reader.ReadInt();

                            if(!IsPlayerIndexInRange(playerIndex))
                                break;

                            Players[playerIndex].TimeLastMessageActionReceived = timeElapsedStart;

                            if(turn != AppData.Session.Turn)
                            {
                                RedoPackets.Add(Packets[i]);
                            }
                            else
                            {
                                // find heroref
                                MapObject heroRefRun = null;

                                // Linear scan over all areas. The first object with a matching
                                // network uid wins, and both loops stop there.
                                for(int j = 0; j < AppData.Session.Map.Areas.Count; j++)
                                {
                                    for(int k = 0; k < AppData.Session.Map.Areas[j].MapObjects.Count; k++)
                                    {
                                        if(AppData.Session.Map.Areas[j].MapObjects[k].UniqueNetworkUid == heroTurnUniqueNetworkUid)
                                        {
                                            heroRefRun = AppData.Session.Map.Areas[j].MapObjects[k];
                                            break;
                                        }
                                    }

                                    if(heroRefRun != null)
                                        break;
                                }

                                // Actions run only if it is currently this player's hero turn.
                                // Otherwise the packet is consumed and dropped.
                                if(heroRefRun != null && AppSupportFunctions.IsMultiplayerHeroTurnForPlayerIndex(playerIndex))
                                {
                                    AppFunctionsManager.PerformActionOnTile(heroRefRun, new GridCell(x, y), playerIndex);
                                }
                                else
                                {
                                }
                            }
                            break;

                        case PacketId.CastSpell:
                            byte playerIndexSpell = Reader.ReadByte();
                            heroTurnUniqueNetworkUid = Reader.ReadUInt();
                            byte itemIndex = Reader.ReadByte();
                            byte selectedCellsLength = Reader.ReadByte();
                            // Stays null when the packet carries zero cells.
                            GridCell[] selectedCells = null;

                            if(selectedCellsLength > 0)
                                selectedCells = new GridCell[selectedCellsLength];

                            for(int j = 0; j < selectedCellsLength; j++)
                            {
                                selectedCells[j].X = Reader.ReadInt();
                                selectedCells[j].Y = Reader.ReadInt();
                            }

                            turn = Reader.ReadInt();

                            if(!IsPlayerIndexInRange(playerIndexSpell))
                                break;

                            Players[playerIndexSpell].TimeLastMessageActionReceived = timeElapsedStart;

                            if(turn != AppData.Session.Turn)
                            {
                                RedoPackets.Add(Packets[i]);
                            }
                            else
                            {
                                // find heroref
                                MapObject heroRefRun = null;

                                for(int j = 0; j < AppData.Session.Map.Areas.Count; j++)
                                {
                                    for(int f = 0; f < AppData.Session.Map.Areas[j].MapObjects.Count; f++)
                                    {
                                        if(AppData.Session.Map.Areas[j].MapObjects[f].UniqueNetworkUid == heroTurnUniqueNetworkUid)
                                        {
                                            heroRefRun = AppData.Session.Map.Areas[j].MapObjects[f];
                                            break;
                                        }
                                    }

                                    if(heroRefRun != null)
                                        break;
                                }

                                // itemIndex is checked against the hero's item count before
                                // indexing.
                                ItemHolder itemHolder = heroRefRun != null && itemIndex < heroRefRun.Items.Count() ? heroRefRun.Items[itemIndex] : null;

                                if(heroRefRun != null && itemHolder != null && AppSupportFunctions.IsMultiplayerHeroTurnForPlayerIndex(playerIndexSpell))
                                {
                                    AppFunctionsManager.CastSpell(heroRefRun, itemHolder.Object.GetComponent<SpecialPowerComponent>(), itemHolder, selectedCells);
                                }
                                else
                                {
                                }
                            }
                            break;

                        case PacketId.PlayerLeftGame:
                            playerIndex = Reader.ReadByte();

                            if(!IsPlayerIndexInRange(playerIndex))
                                break;

                            AppFunctionsManager.PlayerLeftGame(playerIndex);
                            // Marks the slot as gone, so HaveAllPlayersSelectedHero no longer
                            // waits for it.
                            Players[playerIndex].HasDisconnected = true;
                            break;

                        case PacketId.Chat:
                            playerIndex = Reader.ReadByte();
                            string characterSpeech = Reader.ReadString();

                            // HeroRefs is indexed by player index too, so the index must be valid
                            // for both lists.
                            if(!IsPlayerIndexInRange(playerIndex) || playerIndex >= AppData.Session.HeroRefs.Count())
                                break;

                            Players[playerIndex].TimeLastMessageActionReceived = timeElapsedStart;

                            ScriptComponent.CharacterTalkLongSpeech(AppData.Session.HeroRefs[playerIndex], characterSpeech);
                            break;

                        case PacketId.SelectHero:
                            byte receivedPlayerIndex = Reader.ReadByte();
                            byte selectedHeroIndex = Reader.ReadByte();

                            if(!IsPlayerIndexInRange(receivedPlayerIndex))
                                break;

                            Players[receivedPlayerIndex].TimeLastMessageActionReceived = timeElapsedStart;

                            // A player's first valid selection is final. Later SelectHero packets
                            // for the same slot are ignored.
                            if(Players[receivedPlayerIndex].HasSelectedHero == false)
                            {
                                if(selectedHeroIndex >= 0 && selectedHeroIndex < App.Singleton.MainPage.GameControl.MultiplayerHeroDefs.Length)
                                {
                                    // ensure hero isn't selected
                                    bool isAvailable = true;

                                    for(int h = 0; h < Players.Count; h++)
                                    {
                                        // Unselected players hold byte.MaxValue, so only real
                                        // choices block this index.
                                        if(Players[h].SelectedHeroIndex == selectedHeroIndex)
                                        {
                                            isAvailable = false;
                                            break;
                                        }
                                    }

                                    // assign player selected hero to this index because he's available
                                    if(isAvailable)
                                    {
                                        Players[receivedPlayerIndex].SelectedHeroIndex = selectedHeroIndex;
                                        Players[receivedPlayerIndex].HasSelectedHero = true;
                                        AppSupportFunctions.ChangeCharacterForPlayerDynamically(receivedPlayerIndex, App.Singleton.MainPage.GameControl.MultiplayerHeroDefs[selectedHeroIndex].Id);
                                    }
                                }
                            }
                            break;

                        case PacketId.PlayerEndTurn:
                            // Any received end of turn restarts the idle timer, even one for
                            // another turn.
                            LastTimeSendPacketTimer = 0.0f;
                            playerIndex = Reader.ReadByte();
                            heroTurnUniqueNetworkUid = Reader.ReadUInt();
                            turn = Reader.ReadInt();

                            if(!IsPlayerIndexInRange(playerIndex))
                                break;

                            Players[playerIndex].TimeLastMessageActionReceived = timeElapsedStart;

                            if(turn != AppData.Session.Turn)
                            {
                                RedoPackets.Add(Packets[i]);
                            }
                            else
                            {
                                // find heroref
                                MapObject heroRefRun = null;

                                for(int j = 0; j < AppData.Session.Map.Areas.Count; j++)
                                {
                                    for(int k = 0; k < AppData.Session.Map.Areas[j].MapObjects.Count; k++)
                                    {
                                        if(AppData.Session.Map.Areas[j].MapObjects[k].UniqueNetworkUid == heroTurnUniqueNetworkUid)
                                        {
                                            heroRefRun = AppData.Session.Map.Areas[j].MapObjects[k];
                                            break;
                                        }
                                    }

                                    if(heroRefRun != null)
                                        break;
                                }

                                if(heroRefRun != null && AppSupportFunctions.IsMultiplayerHeroTurnForPlayerIndex(playerIndex))
                                {
                                    AppFunctionsManager.EndofTurn(0.0f);
                                }
                                else
                                {
                                }
                            }
                            break;
                    }
                }

                // Processed packets are removed, then held ones are appended for the next frame.
                Packets.Clear();

                if(RedoPackets.Count > 0)
                    Packets.AddRange(RedoPackets);
            }
        }

//> Abstract methods

        public abstract void Connect();
        public abstract void Send();
        public abstract void Disconnect();
        public abstract void FindGame(bool friendsOnly);
        public abstract void ReceiveByteData(byte[] bytes);
        /// <summary>
        /// Called from Update every 5 seconds, while LockObject is held.
        /// </summary>
        public abstract void ExchangeAliveBeep(); // keep alive it not supported on all network transports (Eg: Xbox 360 "no-op")
        public abstract bool IsConnected();
    }

    public class NetworkScriptCustomServer : NetworkScript
    {
        public List<byte> Buffer = new List<byte>();
        public Socket Socket;
        /// <summary>
        /// Size of one receive chunk. Larger frames build up over several reads in Buffer.
        /// </summary>
        private byte[] InputBuffer = new byte[10240];

        public override void Connect()
        {
            try
            {
                IPAddress[] hostIPAddresses = System.Net.Dns.GetHostAddresses("lobby.example");
                // The first resolved address is used.
                IPEndPoint endPoint = new IPEndPoint(hostIPAddresses[0], 54500);
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.BeginConnect(endPoint, ConnectCallback, socket);
            }
            catch(System.Exception e)
            {
            }
        }

        public override bool IsConnected()
        {
            if(Socket == null)
                return false;

            return Socket.Connected;
        }

        /// <summary>
        /// Socket is assigned before EndConnect, so it is set even when the connect fails. Any
        /// failure is swallowed and no receive starts.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                Socket = (Socket)ar.AsyncState;
                Socket.EndConnect(ar);
                Receive();
            }
            catch(System.Exception e)
            {
            }
        }

        /// <summary>
        /// Every completed receive rearms this, so exactly one read is pending at a time.
        /// </summary>
        private void Receive()
        {
            try
            {
                Socket.BeginReceive(InputBuffer, 0, InputBuffer.Length, SocketFlags.None, ReceiveCallback, null);
            }
            catch(System.Exception e)
            {
            }
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // A zero-byte read means the peer closed the connection. Returning here stops
                // further reads.
                int bytesReceived = Socket.EndReceive(ar);

                if(bytesReceived <= 0)
                    return;

                if(bytesReceived > 0)
                {
                    for(int i = 0; i < bytesReceived; i++)
                    {
                        Buffer.Add(InputBuffer[i]);
                    }

                    // Extracts as many complete frames as Buffer holds. A partial frame stays for
                    // the next read.
                    while(true)
                    {
                        if(Buffer.Count >= 4)
                        {
                            byte[] intBytes = new byte[4];

                            intBytes[0] = Buffer[0];
                            intBytes[1] = Buffer[1];
                            intBytes[2] = Buffer[2];
                            intBytes[3] = Buffer[3];

                            // BitConverter uses the machine byte order. The length includes its
                            // own four bytes, so a frame of size 9 is the header plus 5 bytes.
                            int byteFrameSize = BitConverter.ToInt32(intBytes, 0);

                            // A length below 4 cannot even cover the header. All buffered bytes
                            // are discarded, since the stream position is lost.
                            if(byteFrameSize < 4)
                            {
                                Buffer.Clear();
                                break;
                            }

                            if(Buffer.Count >= byteFrameSize)
                            {
                                PacketData packetData = new PacketData();
                                packetData.Bytes = new byte[byteFrameSize];

                                Buffer.CopyTo(0, packetData.Bytes, 0, byteFrameSize);
                                Buffer.RemoveRange(0, byteFrameSize);

                                // Buffer is only touched on this callback path. Only the handoff
                                // to Packets needs the lock.
                                lock(LockObject)
                                {
                                    Packets.Add(packetData);
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Receive();
            }
            catch(System.Exception e)
            {
            }
        }

        public override void Send()
        {
            try
            {
                // ToArray hands BeginSend its own array, so Writer can be reused before the send
                // completes.
                Socket.BeginSend(Writer.ByteBuffer.ToArray(), 0, Writer.ByteBuffer.Count, SocketFlags.None, new AsyncCallback(SendCallback), null);
            }
            catch(System.Exception e)
            {
                // Failures, including a null Socket before connecting, are only logged. The idle
                // timer is reset either way.
                Console.WriteLine(e.ToString());
            }

            LastTimeSendPacketTimer = 0.0f;
        }

        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                int bytesSent = Socket.EndSend(ar);
            }
            catch(System.Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        public override void Disconnect()
        {
            // Taken under LockObject so the Socket is not closed while Update is sending with it.
            lock(LockObject)
            {
                try
                {
                    if(Socket != null)
                    {
                        Socket.Close();
                        Socket = null;
                    }
                }
                catch(System.Exception e)
                {
                }
            }
        }

        public override void FindGame(bool friendsOnly)
        {
            // Clears all state from a previous match before asking the server for a new one.
            Players.Clear();
            MyPlayer = null;
            RedoPackets.Clear();
            Packets.Clear();
            Writer.Begin(PacketId.FindGame);
            Writer.End();
            Send();
        }

        public override void ReceiveByteData(byte[] bytes)
        {
        }

        public override void ExchangeAliveBeep()
        {
            if(Socket != null &&
               Socket.Connected)
            {
                try
                {
                    Writer.Begin(PacketId.AliveBeep);
                    Writer.End();
                    Socket.BeginSend(Writer.ByteBuffer.ToArray(), 0, Writer.ByteBuffer.Count, SocketFlags.None, new AsyncCallback(SendCallback), null);
                }
                catch(System.Exception e)
                {
                }
            }
        }
    }

    /// <summary>
    /// Bytes arrive through ReceiveByteData from outside this class. Send only resets the idle
    /// timer.
    /// </summary>
    public class NetworkScriptIOS : NetworkScript
    {
        public override void ExchangeAliveBeep()
        {
            // keep alive not supported
        }

        public override bool IsConnected()
        {
            return true;
        }

        public override void Connect()
        {
        }

        public override void FindGame(bool friendsOnly)
        {
            Players.Clear();
            MyPlayer = null;
            RedoPackets.Clear();
            Packets.Clear();
        }

        public override void Send()
        {
            LastTimeSendPacketTimer = 0.0f;
        }

        public override void ReceiveByteData(byte[] bytes)
        {
            PacketData packetData = new PacketData();

            // The caller's array is stored as is, so it must not be reused after this call.
            packetData.Bytes = bytes;

            lock(LockObject)
            {
                Packets.Add(packetData);
            }
        }

        public override void Disconnect()
        {
        }
    }

    /// <summary>
    /// Every transport member is a no-op, and IsConnected always reports true.
    /// </summary>
    public class NetworkScriptXbox : NetworkScript
    {
        public override void ExchangeAliveBeep()
        {
            // keep alive not supported
        }

        public override void Connect()
        {
        }

        public override bool IsConnected()
        {
            return true;
        }

        public override void FindGame(bool friendsOnly)
        {
            Players.Clear();
            MyPlayer = null;
            RedoPackets.Clear();
            Packets.Clear();
        }

        public override void Send()
        {
        }

        public override void ReceiveByteData(byte[] bytes)
        {
        }

        public override void Disconnect()
        {
        }
    }
}
