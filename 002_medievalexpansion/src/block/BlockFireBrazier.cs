/*
 * Runs a fire brazier whose fuel and burning state live in a BEFireBrazier block entity at the
 * same position. On the client, OnLoaded builds one cached pair of help prompts, for fuel items
 * and for igniting blocks. Each prompt shows only when the block entity there has room for fuel or
 * can be lit. Lighting goes through the engine's ignite hooks: OnTryIgniteBlock reports progress
 * and emits fire particles while the player holds the igniter, then OnTryIgniteBlockOver calls
 * TryIgnite on the block entity. Right-clicks are passed to the block entity, with default block
 * handling used when there is none.
 */
namespace medievalexpansion.src.block
{
    using medievalexpansion.src.blockentity;
    using System;
    using System.Collections.Generic;
    using Vintagestory.API.Client;
    using Vintagestory.API.Common;
    using Vintagestory.API.MathTools;
    using Vintagestory.API.Util;
    using Vintagestory.GameContent;

    public class BlockFireBrazier : Block
    {
        /// <summary>
        /// Starts empty rather than null so GetPlacedBlockInteractionHelp can always append to it,
        /// including on the server and for creative variants, where it is never filled.
        /// </summary>
        private WorldInteraction[] interactions = new WorldInteraction[0];

        public bool IsInfinite { get; private set; }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            if (api.Side != EnumAppSide.Client)
            {
                // The server returns before the variant is read, so IsInfinite keeps its default
                // of false on that side.
                return;
            }

            ICoreClientAPI capi = api as ICoreClientAPI;

            try
            {
                // Reading a variant the block does not define throws, and the catch treats such a
                // block as a normal, finite brazier.
                this.IsInfinite = this.Variant["mode"] == "creative";
            }
            catch (Exception)
            {

                this.IsInfinite = false;
            }

            if (!IsInfinite)
            {
                // Cached under one fixed key, so the list is built once per API and shared by
                // every brazier variant that reaches this point; the lambdas below capture the api
                // of that first call.
                this.interactions = ObjectCacheUtil.GetOrCreate(api, "brazierBlockInteractions", () =>
                {
                    List<ItemStack> listBurnables = new List<ItemStack>();
                    List<ItemStack> listIgniters = new List<ItemStack>();

                    // Fuel prompts list every item with a burn temperature of at least 700 and a
                    // burn duration of at least 24.
                    api.World.Collectibles.FindAll(x => x.ItemClass == EnumItemClass.Item && x.CombustibleProps != null && x.CombustibleProps.BurnTemperature >= 700 && x.CombustibleProps.BurnDuration >= 24).ForEach(x =>
                    {
                        List<ItemStack> stacks = x.GetHandBookStacks(capi);
                        if (stacks != null)
                        {
                            listBurnables.AddRange(stacks);
                        }
                    });

                    // Igniter prompts list blocks that carry the CanIgnite behavior.
                    api.World.Collectibles.FindAll(x => x is Block && (x as Block).HasBehavior<BlockBehaviorCanIgnite>(false)).ForEach(x =>
                    {
                        List<ItemStack> stacks = x.GetHandBookStacks(capi);
                        if (stacks != null)
                        {
                            listIgniters.AddRange(stacks);
                        }
                    });

                    return new WorldInteraction[] {
                        new WorldInteraction()
                        {
                            ActionLangCode = Code.Domain + ":blockhelp-firebrazier-fuel",
                            HotKeyCode = null,
                            MouseButton = EnumMouseButton.Right,
                            Itemstacks = listBurnables.ToArray(),
                            GetMatchingStacks = (wi, bs, es) =>
                            {
                                var be = api.World.BlockAccessor.GetBlockEntity(bs.Position) as BEFireBrazier;
                                // Returning null hides the prompt, so fuel is offered only while
                                // stored burn time is below the maximum.
                                return (be != null && be.fuelBurnTime < be.maxFuelBurnTime) ? wi.Itemstacks : null;
                            }
                        },
                        new WorldInteraction()
                        {
                            ActionLangCode = Code.Domain + ":blockhelp-firebrazier-ignite",
                            HotKeyCode = "sneak",
                            MouseButton = EnumMouseButton.Right,
                            Itemstacks = listIgniters.ToArray(),
                            GetMatchingStacks = (wi, bs, es) =>
                            {
                                var be = api.World.BlockAccessor.GetBlockEntity(bs.Position) as BEFireBrazier;

                                // The ignite prompt appears only if the block entity allows
                                // ignition and is not already burning.
                                return (be != null && be.CanIgnite && !be.IsBurning) ? wi.Itemstacks : null;
                            }
                        }
                    };
                });
            }
        }

        public override EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting)
        {
            var be = byEntity.World.BlockAccessor.GetBlockEntity(pos) as BEFireBrazier;
            // A missing block entity, one that cannot be lit, or an infinite one stops ignition
            // and also blocks the default ignite handling.
            if (be == null || !be.CanIgnite || be.IsInfinite)
            {
                return EnumIgniteState.NotIgnitablePreventDefault;
            }

            // Limits particles to some ticks: when s is 0.35, (int)(30 * 0.35) = 10 and 10 % 9 =
            // 1, so a particle spawns; when s is 0.5, the value is 15 and nothing spawns.
            if (secondsIgniting > 0.25f && (int)(30 * secondsIgniting) % 9 == 1)
            {
                Random rnd = byEntity.World.Rand;
                // Picks a random point within the middle half of the block's footprint, at 0.875
                // block height.
                Vec3d pos2 = new Vec3d(pos.X + 0.25 + 0.5 * rnd.NextDouble(), pos.Y + 0.875f, pos.Z + 0.25 + 0.5 * rnd.NextDouble());

                Block fireBlock = byEntity.World.GetBlock(new AssetLocation("fire"));

                AdvancedParticleProperties particleProps = fireBlock.ParticleProperties[fireBlock.ParticleProperties.Length - 1];
                particleProps.basePos = pos2;

                particleProps.Quantity.avg = 1;

                IPlayer player = null;
                if (byEntity is EntityPlayer)
                {
                    player = byEntity.World.PlayerByUid(((EntityPlayer)byEntity).PlayerUID);
                }
                byEntity.World.SpawnParticles(particleProps, player);

                particleProps.Quantity.avg = 0;
            }

            // Reports IgniteNow at 1.5 seconds, while the over hook already lights the brazier
            // from 1.45 seconds.
            if (secondsIgniting >= 1.5f)
            {
                return EnumIgniteState.IgniteNow;
            }

            return EnumIgniteState.Ignitable;
        }

        public override void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
        {
            // From 1.45 seconds the default ignition is suppressed, and TryIgnite runs only when
            // the igniting entity resolves to a player.
            if (secondsIgniting >= 1.45f)
            {
                handling = EnumHandling.PreventDefault;

                IPlayer player = null;
                if (byEntity is EntityPlayer)
                {
                    player = byEntity.World.PlayerByUid(((EntityPlayer)byEntity).PlayerUID);
                }

                if (player != null)
                {
                    (byEntity.World.BlockAccessor.GetBlockEntity(pos) as BEFireBrazier)?.TryIgnite();
                }
            }
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // The null-conditional chain falls back to base handling when no BEFireBrazier is at
            // the position.
            return (world.BlockAccessor.GetBlockEntity(blockSel.Position) as BEFireBrazier)?.OnPlayerInteract(world, byPlayer, blockSel) ?? base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            // The brazier prompts come first, followed by the base block's help.
            return this.interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }
    }
}
