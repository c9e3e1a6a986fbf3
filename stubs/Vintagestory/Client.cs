// Stand-in for the game's Vintagestory.API.Client: the client API, its GUI (dialogs, composers, elements), input, network and tesselation.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public delegate bool IsPlayerReadyDelegate(ref EnumHandling handling);
    public delegate void NetworkServerMessageHandler<T>(T packet);
    public delegate void DrawDelegateWithBounds(Cairo.Context ctx, Cairo.ImageSurface surface, ElementBounds currentBounds);
    public delegate void SelectionChangedDelegate(string code, bool selected);

    public interface ICoreClientAPI : ICoreAPI
    {
        new IClientWorldAccessor World { get; }
        IClientEventAPI Event { get; }
        IInputAPI Input { get; }
        IGuiAPI Gui { get; }
        IClientNetworkAPI Network { get; }
        bool IsSinglePlayer { get; }
        ITesselatorAPI Tesselator { get; }
        ITesselatorManager TesselatorManager { get; }
        IBlockTextureAtlasAPI BlockTextureAtlas { get; }
    }

    public interface IClientPlayer : IPlayer { }

    public interface IClientWorldAccessor : IWorldAccessor
    {
        IClientPlayer Player { get; }
        ILoadedSound LoadSound(SoundParams param);
    }

    public interface IClientEventAPI
    {
        event IsPlayerReadyDelegate IsPlayerReady;
        event Action LeaveWorld;
        event Action LeftWorld;
        long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0);
        void UnregisterGameTickListener(long listenerId);
    }

    public enum GlKeys { A = 83, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }
    public enum HotkeyType { GUIOrOtherControls, MovementControls, CharacterControls, HelpAndOverlays, DevTool }

    public class KeyCombination
    {
        public int KeyCode;
        public bool Ctrl, Alt, Shift;
        public bool Matches(KeyCombination other) => other.KeyCode == KeyCode && other.Ctrl == Ctrl && other.Alt == Alt && other.Shift == Shift;
        public override string ToString() => (Ctrl ? "Ctrl + " : "") + (Alt ? "Alt + " : "") + (Shift ? "Shift + " : "") + (Enum.IsDefined(typeof(GlKeys), KeyCode) ? ((GlKeys)KeyCode).ToString() : KeyCode.ToString());
    }

    public class HotKey
    {
        public KeyCombination CurrentMapping;
        public ActionConsumable<KeyCombination> Handler;
    }

    public interface IInputAPI
    {
        void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type = HotkeyType.GUIOrOtherControls, bool altPressed = false, bool ctrlPressed = false, bool shiftPressed = false);
        void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler);
        HotKey GetHotKeyByCode(string toggleKeyCombinationCode);
    }

    public interface IGuiAPI
    {
        List<GuiDialog> OpenedGuis { get; }
        GuiComposer CreateCompo(string dialogName, ElementBounds bounds);
        List<ElementBounds> GetDialogBoundsInArea(EnumDialogArea area);
    }

    public interface IClientNetworkChannel
    {
        string ChannelName { get; }
        bool Connected { get; }
        IClientNetworkChannel RegisterMessageType(Type type);
        IClientNetworkChannel RegisterMessageType<T>();
        IClientNetworkChannel SetMessageHandler<T>(NetworkServerMessageHandler<T> handler);
        void SendPacket<T>(T message);
    }

    public interface IClientNetworkAPI
    {
        IClientNetworkChannel RegisterChannel(string channelName);
    }

    public enum EnumDialogArea { None, LeftTop, CenterTop, RightTop, LeftMiddle, CenterMiddle, RightMiddle, LeftBottom, CenterBottom, RightBottom, LeftFixed, CenterFixed, RightFixed }
    public enum ElementSizing { Fixed, Percentual, FitToChildren }

    /// <summary>Where an element or dialog sits. Plain layout: fixed position and size, offset by padding and alignment.</summary>
    public class ElementBounds
    {
        public EnumDialogArea Alignment;
        public ElementSizing BothSizing;
        public double fixedX, fixedY, fixedWidth, fixedHeight, fixedPaddingX, fixedPaddingY, fixedMarginX, fixedMarginY, fixedOffsetX, fixedOffsetY;
        public double absOffsetY;
        public List<ElementBounds> ChildBounds = new List<ElementBounds>();

        /// <summary>
        /// Fill gives percentual sizing but no percent width or height, so its InnerWidth and
        /// InnerHeight come from fixedWidth and fixedHeight, which are 0. The game's Fill takes the
        /// full size of its parent.
        /// </summary>
        public static ElementBounds Fill => new ElementBounds { BothSizing = ElementSizing.Percentual };
        public static ElementBounds Fixed(double fixedX, double fixedY, double fixedWidth, double fixedHeight) => Fixed(EnumDialogArea.None, fixedX, fixedY, fixedWidth, fixedHeight);
        public static ElementBounds Fixed(EnumDialogArea alignment, double fixedX, double fixedY, double fixedWidth, double fixedHeight)
            => new ElementBounds { Alignment = alignment, fixedX = fixedX, fixedY = fixedY, fixedWidth = fixedWidth, fixedHeight = fixedHeight };

        public ElementBounds WithAlignment(EnumDialogArea alignment) { Alignment = alignment; return this; }
        public ElementBounds WithFixedPadding(double padding) => WithFixedPadding(padding, padding);
        public ElementBounds WithFixedPadding(double x, double y) { fixedPaddingX = x; fixedPaddingY = y; return this; }
        public ElementBounds WithFixedMargin(double margin) { fixedMarginX = fixedMarginY = margin; return this; }
        public ElementBounds WithFixedAlignmentOffset(double x, double y) { fixedOffsetX = x; fixedOffsetY = y; return this; }
        public ElementBounds WithChildren(params ElementBounds[] bounds) { ChildBounds.AddRange(bounds); return this; }
        public ElementBounds FlatCopy() => (ElementBounds)MemberwiseClone();
        public ElementBounds BelowCopy(double fixedDeltaX = 0, double fixedDeltaY = 0)
        {
            var copy = FlatCopy();
            copy.ChildBounds = new List<ElementBounds>();
            copy.fixedX += fixedDeltaX;
            copy.fixedY += fixedHeight + fixedDeltaY + 2 * fixedPaddingY;
            return copy;
        }

        public double InnerWidth => BothSizing == ElementSizing.FitToChildren && ChildBounds.Count > 0 ? ChildBounds.Max(c => c.fixedX + c.OuterWidth) : fixedWidth;
        public double InnerHeight => BothSizing == ElementSizing.FitToChildren && ChildBounds.Count > 0 ? ChildBounds.Max(c => c.fixedY + c.OuterHeight) : fixedHeight;
        public double OuterWidth => InnerWidth + 2 * fixedPaddingX;
        public double OuterHeight => InnerHeight + 2 * fixedPaddingY;
        public double absX => fixedX + fixedOffsetX + fixedMarginX;
        public double absY => fixedY + fixedOffsetY + absOffsetY + fixedMarginY;
        public double drawX => absX + fixedPaddingX;
        public double drawY => absY + fixedPaddingY;
    }

    public static class ElementStdBounds
    {
        public static ElementBounds AutosizedMainDialog => new ElementBounds { Alignment = EnumDialogArea.CenterMiddle, BothSizing = ElementSizing.FitToChildren };
    }

    public class CairoFont
    {
        public static CairoFont WhiteSmallText() => new CairoFont();
        public static CairoFont WhiteSmallishText() => new CairoFont();
        public static CairoFont WhiteDetailText() => new CairoFont();
    }

    public static class GuiStyle
    {
        public static double DialogToScreenPadding = 10;
    }

    /// <summary>One element of a composer: what it shows and, for the controls, what the player can act on.</summary>
    public class GuiElement
    {
        public string Key;
        public ElementBounds Bounds;
        public virtual string Text { get; set; }
    }

    public class GuiElementDynamicText : GuiElement
    {
        /// <summary>
        /// Only the text is stored. autoHeight, forceRedraw and async are ignored and nothing is
        /// redrawn, whereas the game's element re-renders its text.
        /// </summary>
        public void SetNewText(string text, bool autoHeight = false, bool forceRedraw = false, bool async = false) { Text = text; }
    }

    public class GuiElementSwitch : GuiElement
    {
        public bool On;
        public Action<bool> Handler;
    }

    public class GuiElementDropDown : GuiElement
    {
        public string[] Values;
        public string[] Names;
        public int SelectedIndex;
        public SelectionChangedDelegate Handler;
        public void SetSelectedIndex(int selectedIndex) { SelectedIndex = selectedIndex; }
        public override string Text { get => Names.ElementAtOrDefault(SelectedIndex); set { } }
    }

    public class GuiElementDialogTitleBar : GuiElement
    {
        public Action OnClose;
    }

    public class GuiElementCustomDraw : GuiElement
    {
        public DrawDelegateWithBounds OnDraw;
        public Cairo.ImageSurface Surface = new Cairo.ImageSurface();
    }

    public class GuiComposer
    {
        public ElementBounds Bounds;
        public List<GuiElement> Elements = new List<GuiElement>();

        public GuiComposer(ElementBounds bounds) { Bounds = bounds; }

        private GuiComposer Add(GuiElement element, ElementBounds bounds, string key, string text = null)
        {
            element.Bounds = bounds;
            element.Key = key;
            element.Text = text;
            Elements.Add(element);
            return this;
        }

        public GuiComposer AddShadedDialogBG(ElementBounds bounds, bool withTitleBar = true, double strokeWidth = 5, float alpha = 0.75f) => Add(new GuiElement(), bounds, null);
        public GuiComposer AddGameOverlay(ElementBounds bounds, double[] backgroundColor = null) => Add(new GuiElement(), bounds, null);
        /// <summary>
        /// Neither call changes anything, so later elements are not nested under these bounds. In
        /// the game, elements added between BeginChildElements and EndChildElements get these
        /// bounds as their parent and are placed relative to them.
        /// </summary>
        public GuiComposer BeginChildElements(ElementBounds bounds) => this;
        public GuiComposer EndChildElements() => this;
        public GuiComposer AddStaticCustomDraw(ElementBounds bounds, DrawDelegateWithBounds onRender) => Add(new GuiElementCustomDraw { OnDraw = onRender }, bounds, null);
        public GuiComposer AddStaticText(string text, CairoFont font, ElementBounds bounds, string key = null) => Add(new GuiElement(), bounds, key, text);
        public GuiComposer AddDynamicText(string text, CairoFont font, ElementBounds bounds, string key = null) => Add(new GuiElementDynamicText(), bounds, key, text);
        public GuiComposer AddHoverText(string text, CairoFont font, int width, ElementBounds bounds, string key = null) => Add(new GuiElement(), bounds, key, text);
        public GuiComposer AddDialogTitleBar(string text, Action onClose = null, CairoFont font = null, ElementBounds bounds = null) => Add(new GuiElementDialogTitleBar { OnClose = onClose }, bounds, "title", text);
        public GuiComposer AddSwitch(Action<bool> onToggle, ElementBounds bounds, string key = null, double size = 30, double padding = 4) => Add(new GuiElementSwitch { Handler = onToggle }, bounds, key);
        public GuiComposer AddDropDown(string[] values, string[] names, int selectedIndex, SelectionChangedDelegate onSelectionChanged, ElementBounds bounds, string key = null)
            => Add(new GuiElementDropDown { Values = values, Names = names, SelectedIndex = selectedIndex, Handler = onSelectionChanged }, bounds, key);

        /// <summary>Composes the dialog: runs the static custom draw callbacks once.</summary>
        public GuiComposer Compose(bool focusFirstElement = true)
        {
            // Only custom draw elements get drawn. Every other element renders nothing in this
            // stub, while the game's Compose draws each element of the dialog.
            foreach (var draw in Elements.OfType<GuiElementCustomDraw>())
            {
                draw.Surface = new Cairo.ImageSurface();
                draw.OnDraw(new Cairo.Context(draw.Surface), draw.Surface, draw.Bounds);
            }
            return this;
        }

        public GuiElementDynamicText GetDynamicText(string key) => Elements.OfType<GuiElementDynamicText>().FirstOrDefault(e => e.Key == key);
        public GuiElementSwitch GetSwitch(string key) => Elements.OfType<GuiElementSwitch>().FirstOrDefault(e => e.Key == key);
        public GuiElementDropDown GetDropDown(string key) => Elements.OfType<GuiElementDropDown>().FirstOrDefault(e => e.Key == key);
    }

    public abstract class GuiDialog
    {
        protected ICoreClientAPI capi;
        protected bool opened;

        protected GuiDialog(ICoreClientAPI capi) { this.capi = capi; }

        public virtual GuiComposer SingleComposer { get; set; }
        public abstract string ToggleKeyCombinationCode { get; }

        public virtual bool IsOpened() => opened;

        public virtual bool TryOpen()
        {
            if (!opened)
            {
                opened = true;
                capi.Gui.OpenedGuis.Add(this);
                OnGuiOpened();
            }
            return true;
        }

        public virtual bool TryClose()
        {
            if (opened)
            {
                opened = false;
                capi.Gui.OpenedGuis.Remove(this);
                OnGuiClosed();
            }
            return true;
        }

        public virtual void OnGuiOpened() { }
        public virtual void OnGuiClosed() { }
    }

    public abstract class HudElement : GuiDialog
    {
        protected HudElement(ICoreClientAPI capi) : base(capi) { }
    }

    public abstract class BitmapRef : IDisposable
    {
        public virtual void Dispose() { }
    }

    /// <summary>An image read from a PNG asset: its bytes (bmp) and the size its header gives.</summary>
    public class BitmapExternal : BitmapRef
    {
        public byte[] bmp;

        public BitmapExternal(byte[] pngData)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            // Only the length (at least 24 bytes) and the first eight bytes are checked. The data
            // is kept undecoded with no width or height read, whereas the game decodes the image
            // into pixels.
            if (pngData.Length < 24 || !pngData.Take(8).SequenceEqual(signature)) throw new FormatException("Not a PNG image");
            bmp = pngData;
        }
    }

    public class CustomMeshDataPartInt
    {
        public int[] Values;
        public int Count;
        public CustomMeshDataPartInt(int size) { Values = new int[size]; }
    }

    public class CustomMeshDataPartFloat
    {
        public float[] Values;
        public int Count;
        public CustomMeshDataPartFloat(int size) { Values = new float[size]; }
    }

    /// <summary>A mesh: here only the names of the shapes it was built from and its per-vertex arrays.</summary>
    public class MeshData
    {
        public List<string> Parts = new List<string>();
        public byte[] Rgba = new byte[0];
        public int FlagsCount;
        public CustomMeshDataPartInt CustomInts;
        public CustomMeshDataPartFloat CustomFloats;

        /// <summary>
        /// Merging copies only the part names; no vertices are appended, unlike the game, which
        /// adds the other mesh's vertex and index data.
        /// </summary>
        public void AddMeshData(MeshData data) { if (data != null) Parts.AddRange(data.Parts); }
        /// <summary>
        /// Translate and Rotate return the mesh unchanged here. The game's versions move or turn
        /// every vertex.
        /// </summary>
        public MeshData Translate(Vec3f offset) => this;
        public MeshData Rotate(Vec3f origin, float radX, float radY, float radZ) => this;
        public void Clear() => Parts.Clear();
    }

    public class TextureAtlasPosition
    {
    }

    public interface ITexPositionSource
    {
        TextureAtlasPosition this[string textureCode] { get; }
    }

    public interface IBlockTextureAtlasAPI
    {
        TextureAtlasPosition[] Positions { get; }
    }

    public interface ITerrainMeshPool
    {
        void AddMeshData(MeshData data, int lodlevel = 1);
    }

    public interface ITesselatorAPI
    {
        void TesselateShape(CollectibleObject collObj, Shape shape, out MeshData modeldata, Vec3f meshRotationDeg = null);
        void TesselateShape(string typeForLogging, Shape shapeBase, out MeshData modeldata, ITexPositionSource texSource, Vec3f meshRotationDeg = null, int generalGlowLevel = 0, byte climateColorMapId = 0, byte seasonColorMapId = 0);
    }

    public interface ITesselatorManager
    {
        Shape GetCachedShape(AssetLocation location);
    }

    public interface IAsyncParticleManager
    {
        int Spawn(IParticlePropertiesProvider particleProperties);
    }
}
