using System;
using System.Collections.Generic;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.busineslogic
{
    class RoomRefridgePositionManager
    {
        private static Lazy<RoomRefridgePositionManager> instance = new Lazy<RoomRefridgePositionManager>(() => new RoomRefridgePositionManager());

        private List<BlockPos> roomRefridgerPosition;

        public List<BlockPos> RoomRefridgerPosition { get => roomRefridgerPosition; }

        public static RoomRefridgePositionManager Instance()
        {
            RoomRefridgePositionManager c = instance.Value;
            if(c.roomRefridgerPosition == null)
            {
                c.roomRefridgerPosition = new List<BlockPos>();
            }
            return c;
        }

        public static void Dispose()
        {
            if (instance.Value.roomRefridgerPosition != null)
            {
                instance.Value.roomRefridgerPosition.Clear();
            }
        }

    }
}
