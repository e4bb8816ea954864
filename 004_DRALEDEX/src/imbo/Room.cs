using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DRALEDEX.dataPro;
using Newtonsoft.Json;

namespace DRALEDEX.imbo
{
    /// <summary>A room as the IM API returns it.</summary>
    [Serializable]
    public class Room
    {
        public string id;
        public string jid;
        public string name;
        public string desc;
        public string areaId;
        public string call;
        public string countryId;
        public string latitude;
        public string longitude;
        public string category;
        public string modifier;
        public string userSize;

        /// <summary>The name of one of the user's stored rooms, or null.</summary>
        public string GetRoomNameByJid(string jid)
        {
            Roomfile room = dataInfos.getinstance().getSingleRoomFile(jid);
            return room == null ? null : room.name;
        }
    }

    /// <summary>A room as it is stored, with its notice and members.</summary>
    [Serializable]
    public class Roomfile : Room
    {
        public Roomfile()
        {
        }

        /// <summary>A copy of the room.</summary>
        public Roomfile(Room room)
        {
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(room), this);
        }

        public string detial;
        public ObservableCollection<DataOfRoomMemberfile> members;
    }

    /// <summary>A member of a room.</summary>
    [Serializable]
    public class DataOfRoomMemberfile
    {
        public DataOfRoomMemberfile()
        {
        }

        public DataOfRoomMemberfile(RtnRoomMember member)
        {
            userId = member.userId;
            nickname = member.nickname;
        }

        public string userId;
        public string nickname;
    }

    public class RtnRoomMember
    {
        public string userId;
        public string nickname;
    }

    public class RtnRoomMemberList
    {
        public List<RtnRoomMember> data;
    }

    public class RtnRoomDetial
    {
        public RoomDetial data;

        public class RoomDetial : Room
        {
            public RoomNotice notice;
        }

        public class RoomNotice
        {
            public string text;
        }
    }

    public class RtnRooms
    {
        public List<Room> data;
    }
}
