/*
 * Keeps one shared list of block positions behind a lazily created singleton. Instance() creates
 * the list when it is missing, and Dispose() only empties it, so the same list object exposed by
 * RoomRefridgerPosition survives for later callers.
 */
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
            RoomRefridgePositionManager manager = instance.Value;
            if(manager.roomRefridgerPosition == null)
            {
                manager.roomRefridgerPosition = new List<BlockPos>();
            }
            return manager;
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
