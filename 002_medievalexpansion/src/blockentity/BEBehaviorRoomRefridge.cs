/*
 * Lets a block entity act as a room cooling source. While cooling, it keeps its position
 * registered in the shared RoomRefridgePositionManager list and reports a multiplier through
 * GetRefrigeBonus. The multiplier comes from the general config on the server, and the
 * isAlwaysCooling property can switch cooling on at initialize. The cooling flag and multiplier
 * are saved to tree attributes, and loading them re-registers or removes the position. Breaking or
 * removing the block always unregisters it.
 */
using medievalexpansion.src.busineslogic;
using medievalexpansion.src.businesslogic;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace medievalexpansion.src.blockentity {
  public class BEBehaviorRoomRefridge : BlockEntityBehavior, IRefrigeSource {

    public bool IsCooling { get => isCooling; set => isCooling = value; }

    private bool isCooling = false;
    private bool isAlwaysCooling = false;

    private float refridgeMultiplier;

    public BEBehaviorRoomRefridge(BlockEntity blockEntity) : base(blockEntity) { }

    public override void Initialize(ICoreAPI api, JsonObject properties) {
      base.Initialize(api, properties);

      // Config and properties are read only on the server. On the client, the multiplier and
      // cooling flag come from FromTreeAttributes.
      if (api.Side != EnumAppSide.Server) {
        return;
      }

      this.refridgeMultiplier = FileManager.Instance(api as ICoreServerAPI).LoadGeneralConfig().RoomRefrigeMultiplier;
      this.isAlwaysCooling = properties["isAlwaysCooling"].AsBool(false);
      if (isAlwaysCooling) {
        UpdateCooling(isAlwaysCooling, false);
      }
    }


    public void UpdateCooling(bool isCooling, bool skipClientUpdate) {
      IsCooling = isCooling;
      if (IsCooling) {
        // The Contains check keeps a position from being listed twice when cooling is set again.
        if (!RoomRefridgePositionManager.Instance().RoomRefridgerPosition.Contains(Blockentity.Pos)) {
          RoomRefridgePositionManager.Instance().RoomRefridgerPosition.Add(Blockentity.Pos);
        }
      } else {
        RoomRefridgePositionManager.Instance().RoomRefridgerPosition.Remove(Blockentity.Pos);
      }

      // Unless the caller suppresses it, the server marks the entity dirty so clients get the new
      // flag.
      if(Api != null && Api.Side == EnumAppSide.Server && !skipClientUpdate) {
        Blockentity.MarkDirty(false, null);
      }
    }

    public float GetRefrigeBonus() {
      // If the config multiplier were 0.5, a cooling block would return 0.5 and a non-cooling one
      // 1.0, which is neutral.
      if (!isAlwaysCooling && !IsCooling) {
        return 1.0f;
      }
      return this.refridgeMultiplier;
    }

    public override void OnBlockRemoved() {
      UpdateCooling(false, false);
      base.OnBlockRemoved();
    }

    public override void OnBlockBroken(IPlayer byPlayer) {
      UpdateCooling(false, false);
      base.OnBlockBroken(byPlayer);
    }

    public override void ToTreeAttributes(ITreeAttribute tree) {
      base.ToTreeAttributes(tree);
      tree.SetFloat("refridgeMultiplier", this.refridgeMultiplier);
      tree.SetBool("isCooling", this.isCooling);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve) {
      base.FromTreeAttributes(tree, worldAccessForResolve);
      this.refridgeMultiplier = tree.GetFloat("refridgeMultiplier", 0);
      this.isCooling = tree.GetBool("isCooling", false);
      // Loading also updates the manager's list, so a reloaded cooling block is listed again.
      UpdateCooling(isCooling, false);
    }

  }
}
