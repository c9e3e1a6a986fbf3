/*
 * Base block entity for multi-block gates that switch between closed and opened block variants
 * after a timed animation. On the server, a subclass's interaction sets IsChanging and a delay.
 * The 50 ms server tick then raises somebodyIsInteracting, syncs it to clients through MarkDirty
 * and the tree attributes, and, once the delay has passed, swaps the main block and every spacer
 * block to the other state. Each client starts its own timer when it sees the flag, plays the
 * animation, and performs the same swap locally when its delay runs out. Grid size, spacer names,
 * sounds and animation lengths come from the block's JSON attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection.Emit;
using gates.src.model;
using gates.src.util;
using medievalexpansion.src.util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace gates.src.blockentity
{
    public abstract class AbstractMultiBlockEntity : BlockEntity
    {
        /// <summary>
        /// Subclasses divide the computed delay by this, so values above 1 shorten the wait before
        /// the switch.
        /// </summary>
        protected float speed = 1;
        protected bool IsChanging = false;
        /// <summary>
        /// On the server this is the interaction time. On the client it is set when
        /// somebodyIsInteracting is first seen and reset to 0 after the switch, so 0 means no
        /// client timer is running.
        /// </summary>
        protected long lastInteractionInMillis = 0;
        protected int milliSecondsForAnimationDelay;
        /// <summary>
        /// Shared flag sent to clients; while it is true, the client plays the animation and waits
        /// for the delay.
        /// </summary>
        protected bool somebodyIsInteracting = false;


        protected string AnimKey { get; set; }
        protected Block OwnBlock { get; set; }

        protected int AnimCount => AnimUtil == null ? 0 : AnimUtil.activeAnimationsByAnimCode.Count;
        protected BlockEntityAnimationUtil AnimUtil { get; set; }
        protected BlockPos CurrentPos => Pos;
        protected ICoreAPI CoreApi => Api;

        /// <summary>
        /// Inclusive last index, so a value of 2 means three fields per row; GenerateSpacerList
        /// iterates from 0 through this value.
        /// </summary>
        protected virtual int LastFieldIndex()
        {
            return OwnBlock.Attributes["lastFieldIndex"].AsInt();

        }

        protected virtual int LastrowIndex()
        {
            return OwnBlock.Attributes["lastrowIndex"].AsInt();

        }
        protected virtual string SpacerBlockNameHorizontal()
        {
            return OwnBlock.Attributes["spacerBlockNameHorizontal"].AsString();
        }

        protected virtual string SpacerBlockNameVertical()
        {
            return OwnBlock.Attributes["spacerBlockNameVertical"].AsString();
        }

        /// <summary>
        /// The default is vertical only; subclasses that also list HORIZONTAL change how
        /// GenerateSpacerList fills row 0.
        /// </summary>
        protected virtual List<OrientationEnum> SupportedOrientation => new List<OrientationEnum> { OrientationEnum.VERTICAL };


        public virtual bool IsClosed()
        {
            return OwnBlock.Variant["state"] == "closed";
        }

        protected virtual Block GetOpenState()
        {
            return CoreApi.World.BlockAccessor.GetBlock(OwnBlock.CodeWithVariant("state", "opened"));
        }

        protected virtual Block GetClosedState()
        {

            return CoreApi.World.BlockAccessor.GetBlock(OwnBlock.CodeWithVariant("state", "closed"));
        }

        protected virtual Block GetBetweenState()
        {
            return null;

        }

        /// <summary>
        /// Reads the block now at pos, whose last code part is taken as its facing, and resolves
        /// the variant of that code with state closed and the same horizontalorientation.
        /// </summary>
        protected virtual Block GetOtherClosedBlock(BlockPos pos)
        {
            Block currentBlock = CoreApi.World.BlockAccessor.GetBlock(pos);
            AssetLocation assetLocation = currentBlock.CodeWithVariants(new Dictionary<string, string> { { "state", "closed" }, { "horizontalorientation", BlockFacing.FromCode(currentBlock.LastCodePart()).Code } });
            return CoreApi.World.BlockAccessor.GetBlock(assetLocation);
        }

        protected virtual Block GetOtherOpenBlock(BlockPos pos)
        {

            Block currentBlock = CoreApi.World.BlockAccessor.GetBlock(pos);
            AssetLocation assetLocation = currentBlock.CodeWithVariants(new Dictionary<string, string> { { "state", "opened" }, { "horizontalorientation", BlockFacing.FromCode(currentBlock.LastCodePart()).Code } });

            return CoreApi.World.BlockAccessor.GetBlock(assetLocation);
        }

        protected virtual AssetLocation GetOpenSound()
        {
            return new AssetLocation("medievalexpansion:sounds/" + OwnBlock.Attributes["openSound"].AsString());
        }

        protected virtual AssetLocation GetCloseSound()
        {

            return new AssetLocation("medievalexpansion:sounds/" + OwnBlock.Attributes["closeSound"].AsString());

        }

        protected virtual string GetAnimationName()
        {
            return OwnBlock.Attributes["animKey"].ToString();
        }

        /// <summary>
        /// Subclasses multiply these lengths by 31 and divide by speed to get the switch delay in
        /// milliseconds.
        /// </summary>
        protected virtual int GetAnimationLengthForOpening()
        {
            return OwnBlock.Attributes["animOpenLength"].AsInt();
        }

        protected virtual int GetAnimationLengthForClosing()
        {
            return OwnBlock.Attributes["animCloseLength"].AsInt();

        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            OwnBlock = api.World.BlockAccessor.GetBlock(CurrentPos);

            // Blocks from the gates domain with model in their path are handed to the repairer on
            // the server and get no animator or tickers.
            if (OwnBlock.Code.Domain.ToLower().Equals("gates"))
            {
                if (OwnBlock.Code.Path.ToLower().Contains("model") && api.Side == EnumAppSide.Server)
                {
                    Repairer.Instance.TryRepair(OwnBlock, CurrentPos);
                }
            }
            else
            {

                // Spacer blocks return before any animator or ticker is set up, so only the main
                // block drives the switch. The test is a substring match, so an empty spacer name
                // matches every block.
                if (OwnBlock.Code.ToString().Contains(SpacerBlockNameHorizontal()) || OwnBlock.Code.ToString().Contains(SpacerBlockNameVertical()))
                {
                    return;
                }

                if (OwnBlock.Id != 0 && api.World.Side == EnumAppSide.Client)
                {
                    InitiateAnimUtil();
                }

                SetupGameTickers();

            }

        }

        /// <summary>
        /// Lists every grid cell except field 0, row 0, which is the main block itself. spacerCount
        /// numbers cells in row-major order and becomes each spacer name's suffix. When both
        /// orientations are supported, vertical spacers start at row 1 while horizontal ones cover
        /// every cell. For example, last field 1 and last row 1 give H1, then V2 and H2, then V3
        /// and H3: five entries.
        /// </summary>
        protected List<SpacerHelper> GenerateSpacerList()
        {
            int spacerCount = 0;
            List<SpacerHelper> spacerHelper = new List<SpacerHelper>();
            for (int rowincr = 0; rowincr <= LastrowIndex(); rowincr++)
            {
                for (int fieldincr = 0; fieldincr <= LastFieldIndex(); fieldincr++)
                {
                    // The origin cell still advances spacerCount, so the first spacer gets suffix
                    // 1.
                    if (rowincr == 0 && fieldincr == 0)
                    {
                        spacerCount++;
                        continue;
                    }

                    if (SupportedOrientation.Contains(OrientationEnum.VERTICAL))
                    {
                        int max = 0;
                        if (SupportedOrientation.Count == 2)
                            max = 1;

                        if (rowincr >= max)
                        {
                            spacerHelper.Add(SpacerHelperFactory.CreateSpacerHelper(fieldincr, rowincr, SpacerBlockNameVertical() + spacerCount.ToString(), OrientationEnum.VERTICAL, null));
                        }
                    }

                    if (SupportedOrientation.Contains(OrientationEnum.HORIZONTAL))
                    {
                        spacerHelper.Add(SpacerHelperFactory.CreateSpacerHelper(fieldincr, rowincr, SpacerBlockNameHorizontal() + spacerCount.ToString(), OrientationEnum.HORIZONTAL, null));
                    }

                    spacerCount++;
                }
            }
            return spacerHelper;
        }

        /// <summary>
        /// This is run again after each switch, because the animator is keyed by the current block
        /// code and uses that block's shape rotation.
        /// </summary>
        protected void InitiateAnimUtil()
        {
            AnimUtil = new BlockEntityAnimationUtil(CoreApi, this);
            AnimKey = GetAnimationName();
            AnimUtil.InitializeAnimator(OwnBlock.Code.ToString(), new Vec3f(OwnBlock.Shape.rotateX, OwnBlock.Shape.rotateY, OwnBlock.Shape.rotateZ));
        }



        /// <summary>
        /// Disposes the animated renderer and stops the animation so nothing keeps drawing after
        /// the block is gone.
        /// </summary>
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            if (AnimUtil != null)
            {
                AnimUtil.renderer.Dispose();
                AnimUtil.StopAnimation(AnimKey);
            }
        }

        protected void SetupGameTickers()
        {
            // The client ticker drives the animation; the server ticker performs the switch that
            // clients later mirror.
            if (Api.Side == EnumAppSide.Client)
            {
                RegisterGameTickListener(OnClientGameTick, 50);
            }
            else
            {
                RegisterGameTickListener(OnServerGameTick, 50);
            }
        }

        protected void OnServerGameTick(float dt)
        {
            // On the first tick after an interaction, this raises the shared flag once and calls
            // MarkDirty so clients receive it and start animating.
            if (IsChanging && !somebodyIsInteracting)
            {
                somebodyIsInteracting = true;
                MarkDirty();
            }
            // Switches once elapsed time reaches lastInteractionInMillis plus the delay. For
            // example, an interaction at 10000 ms with a 620 ms delay switches on the first tick
            // at or after 10620 ms.
            if (IsChanging && !((lastInteractionInMillis + milliSecondsForAnimationDelay) > Api.World.ElapsedMilliseconds))
            {
                somebodyIsInteracting = false;

                SwitchEntityBlock();
                IsChanging = false;
                MarkDirty();
            }

        }

        protected void OnClientGameTick(float tickLength)
        {
            if (OwnBlock == null || Api == null || Api.World == null)
                return;
            // The client keeps its own timer, started the first time it sees the flag, because
            // lastInteractionInMillis is not written to the tree attributes.
            if (somebodyIsInteracting)
            {
                if (lastInteractionInMillis == 0)
                {
                    lastInteractionInMillis = Api.World.ElapsedMilliseconds - (long)tickLength;
                }
                AnimationMetaData meta = new AnimationMetaData()
                {
                    Animation = AnimKey,
                    Code = AnimKey,
                    AnimationSpeed = 0.5f,
                }
                ;
                AnimUtil.StartAnimation(meta);
                // After the delay, the client swaps the blocks itself, resets its timer to 0 for
                // the next interaction and rebuilds the animator for the new block code.
                if (!((lastInteractionInMillis + milliSecondsForAnimationDelay) > Api.World.ElapsedMilliseconds))
                {


                    somebodyIsInteracting = false;
                    lastInteractionInMillis = 0;
                    SwitchEntityBlock();
                    if (AnimUtil != null)
                    {
                        AnimUtil.renderer.Dispose();
                        AnimUtil.StopAnimation(AnimKey);
                    }
                    InitiateAnimUtil();

                }

            }

        }

        /// <summary>
        /// Returning true while an animation runs tells the tesselator to skip the static mesh,
        /// leaving rendering to the animator.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            return AnimCount > 0;

        }

        /// <summary>
        /// Derives the facing from the current state's variant before exchanging anything. It then
        /// swaps the main block to the opposite state and updates OwnBlock, so the next IsClosed
        /// call sees the new state. Each spacer's position is computed from CurrentPos with its
        /// field and row, horizontal or vertical by its orientation, and that block is exchanged
        /// for its own opened or closed variant.
        /// </summary>
        protected void SwitchEntityBlock()
        {
            BlockFacing facing;
            var spacerList = GenerateSpacerList();
            if (IsClosed())
            {
                facing = BlockFacing.FromCode(GetClosedState().LastCodePart());
                Api.World.BlockAccessor.ExchangeBlock(GetOpenState().BlockId, CurrentPos);
                OwnBlock = GetOpenState();

                foreach (var spacer in spacerList)
                {
                    BlockPos entityPositionOfSpacer;

                    if (spacer.Orientation == OrientationEnum.HORIZONTAL)
                    {
                        entityPositionOfSpacer = BlockPosCalculator.GetLeftToRightPositionHorizontal(spacer.Field, spacer.Row, facing, CurrentPos);
                    }
                    else
                    {
                        entityPositionOfSpacer = BlockPosCalculator.GetLeftToRightPositionVertical(spacer.Field, spacer.Row, facing, CurrentPos);
                    }

                    Api.World.BlockAccessor.ExchangeBlock(GetOtherOpenBlock(entityPositionOfSpacer).BlockId, entityPositionOfSpacer);
                }
            }

            else
            {
                facing = BlockFacing.FromCode(GetOpenState().LastCodePart());
                Api.World.BlockAccessor.ExchangeBlock(GetClosedState().BlockId, CurrentPos);
                OwnBlock = GetClosedState();

                foreach (var spacer in spacerList)
                {
                    BlockPos entityPositionOfSpacer;

                    if (spacer.Orientation == OrientationEnum.HORIZONTAL)
                    {
                        entityPositionOfSpacer = BlockPosCalculator.GetLeftToRightPositionHorizontal(spacer.Field, spacer.Row, facing, CurrentPos);
                    }
                    else
                    {
                        entityPositionOfSpacer = BlockPosCalculator.GetLeftToRightPositionVertical(spacer.Field, spacer.Row, facing, CurrentPos);
                    }

                    Api.World.BlockAccessor.ExchangeBlock(GetOtherClosedBlock(entityPositionOfSpacer).BlockId, entityPositionOfSpacer);
                }
            }

        }

        protected void DebugMessage(string message)
        {
            if (Api != null && Api.World != null && Api.World.Logger != null)
                Api.World.Logger.Debug(message);

        }

        /// <summary>
        /// Adopts a true flag from the tree but never overwrites a local true with false, so the
        /// client finishes its running animation and clears the flag itself. The delay is taken
        /// from the tree every time.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);

            if(!somebodyIsInteracting)
                somebodyIsInteracting = tree.GetBool("somebodyIsInteracting", false);
            milliSecondsForAnimationDelay = tree.GetInt("milliSecondsForAnimationDelay", 0);
            
        }

        public override void ToTreeAttributes(ITreeAttribute tree) 
        {
            base.ToTreeAttributes(tree);
            tree.SetBool("somebodyIsInteracting", somebodyIsInteracting);
            tree.SetInt("milliSecondsForAnimationDelay", milliSecondsForAnimationDelay);
        }



    }
}
