/*
 * Builds the text of block remap commands that map medievalexpansion drawbridge and portcullis
 * codes to gates codes, then hands the lines to PatchWriter for p300.json. WritePatch300 crosses
 * fixed lists of sizes, woods, states, orientations and block parts returned by the private
 * helpers, each of which builds a new list per call. Every command is wrapped in quotes and
 * followed by a comma, and empty strings separate groups.
 */
using gates.src;

using SharedLibrary;

using System.Collections.Generic;
using System.Text;

using Vintagestory.API.Common;

namespace medievalexpansion.src.util
{
    public class Patcher
    {
        private static readonly string P300_FILE = "p300.json";
        private readonly ICoreAPI api;

        public Patcher(ICoreAPI api)
        {
            this.api = api;
        }

        public void WritePatch300()
        {
            List<string> content = new List<string>();
            // Sizes drive the outermost loop, so all lines for one size come out together.
            Dictionary<string, int> count = GetBridgeAndSpacerCount();
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, int> keyValue in count)
            {
                foreach (string woodType in GetWood())
                {
                    foreach (string state in GetState())
                    {
                        foreach (string orientation in GetHorizontalOrientations())
                        {
                            foreach (string block in GetBridgeBlocks())
                            {
                                // Only the model part produces a line; the spacer entries are
                                // passed over.
                                if (!block.Equals("model"))
                                    continue;
                                // for remapping we need to append strings in following order fill size and state first
                                // otherwise remap and recreation will be faster without blockentity data
                                // 3x4-ladder-oak-closed-east
                                sb.Clear();
                                // Example: size 3x4, oak, opened, south yields "/bir remapq
                                // medievalexpansion:drawbridge3x4-model-oak-opened-south
                                // gates:drawbridge3x4-model-oak-opened-south force", with
                                // identical paths on both sides.
                                sb.Append("\"/bir remapq medievalexpansion:drawbridge");
                                sb.Append(keyValue.Key);
                                sb.Append("-");
                                sb.Append(block);
                                sb.Append("-");
                                sb.Append(woodType);
                                sb.Append("-");
                                sb.Append(state);
                                sb.Append("-");
                                sb.Append(orientation);
                                sb.Append(" ");
                                sb.Append("gates:drawbridge");
                                sb.Append(keyValue.Key);
                                sb.Append("-");
                                sb.Append(block);
                                sb.Append("-");
                                sb.Append(woodType);
                                sb.Append("-");
                                sb.Append(state);
                                sb.Append("-");
                                sb.Append(orientation);
                                sb.Append(" force\",");
                                // Across 8 sizes, 7 woods, 2 states and 4 orientations this adds
                                // 448 command lines.
                                content.Add(sb.ToString());
                                sb.Clear();
                            }
                        }
                        // An empty line closes each wood and state group, 112 in all.
                        content.Add("");
                    }
                }
            }
            // Two empty lines separate the drawbridge section from the portcullis section.
            content.Add("");
            content.Add("");

            Dictionary<string, int> portcullisCount = GetPortcullisAndSpacerCount();
            sb.Clear();
            foreach (KeyValuePair<string, int> keyValue in portcullisCount)
            {
                // The medievalexpansion side takes the dictionary value and the gates side the
                // key, so only the open state differs between the two codes.
                foreach (KeyValuePair<string, string> keyStateValue in GetOld2NewPortcullisState())
                {

                    foreach (string orientation in GetHorizontalOrientations())
                    {
                        foreach (string block in GetPortcullisBlocks())
                        {
                            if (!block.Equals("model"))
                                continue;
                            // for remapping we need to append strings in following order fill size and state first
                            // otherwise remap and recreation will be faster without blockentity data
                            // 3x4-ladder-oak-closed-east
                            // convert old to new ponrcullis type in patcher
                            sb.Clear();
                            // Example: size 3x3, open, south yields "/bir remapq
                            // medievalexpansion:portcullis3x3-model-opened-south
                            // gates:portcullis3x3-model-open-south force".
                            sb.Append("\"/bir remapq medievalexpansion:portcullis");
                            sb.Append(keyValue.Key);
                            sb.Append("-");
                            sb.Append(block);
                            sb.Append("-");
                            sb.Append(keyStateValue.Value);
                            sb.Append("-");
                            sb.Append(orientation);
                            sb.Append(" ");
                            sb.Append("gates:portcullis");
                            sb.Append(keyValue.Key);
                            sb.Append("-");
                            sb.Append(block);
                            sb.Append("-");
                            sb.Append(keyStateValue.Key);
                            sb.Append("-");
                            sb.Append(orientation);
                            sb.Append(" force\",");
                            // 9 sizes, 2 states and 4 orientations give 72 command lines.
                            content.Add(sb.ToString());
                            sb.Clear();
                        }
                        // Since only model emits a line, each portcullis command is followed by
                        // its own empty line, 72 in all.
                        content.Add("");
                    }
                }
            }
            sb.Clear();
            PatchWriter patchWriter = new PatchWriter();
            // The whole list goes to PatchWriter once, after both sections are built.
            patchWriter.CreatePatchFile(P300_FILE, content, api);
        }
        private List<string> GetWood()
        {
            List<string> woods = new List<string>();

            // Wood names form the third dash-separated segment of each drawbridge code.
            woods.Add("oak");
            woods.Add("acacia");
            woods.Add("aged");
            woods.Add("birch");
            woods.Add("kapok");
            woods.Add("maple");
            woods.Add("pine");

            return woods;
        }

        private List<string> GetState()
        {
            List<string> states = new List<string>();

            // State names are used verbatim on both sides of drawbridge commands.
            states.Add("opened");
            states.Add("closed");

            return states;
        }
        private List<string> GetBridgeBlocks()
        {
            List<string> blocks = new List<string>();

            blocks.Add("model");
            blocks.Add("hspacer");
            blocks.Add("vspacer");
            return blocks;
        }

        private List<string> GetPortcullisBlocks()
        {
            List<string> blocks = new List<string>();

            blocks.Add("model");
            blocks.Add("spacer");
            return blocks;
        }

        private Dictionary<string, string> GetOld2NewPortcullisState()
        {
            Dictionary<string, string> states = new Dictionary<string, string>();
            // Keys are the state names written into gates portcullis codes, values the ones
            // written into medievalexpansion codes.
            states.Add("open", "opened");
            states.Add("closed", "closed");
            return states;
        }

        private Dictionary<string, int> GetPortcullisAndSpacerCount()
        {
            Dictionary<string, int> count = new Dictionary<string, int>();
            // Size tags such as 3x3 are appended right after portcullis in both codes.
            count.Add("3x3", 5);
            count.Add("3x4", 8);
            count.Add("3x5", 11);
            count.Add("4x3", 7);
            count.Add("4x4", 11);
            count.Add("4x5", 15);
            count.Add("5x3", 9);
            count.Add("5x4", 14);
            count.Add("5x5", 19);
            return count;
        }

        private Dictionary<string, int> GetBridgeAndSpacerCount()
        {
            Dictionary<string, int> count = new Dictionary<string, int>();
            // These size tags differ from the portcullis ones and are appended right after
            // drawbridge.
            count.Add("3x4", 11);
            count.Add("3x5", 14);
            count.Add("3x6", 17);
            count.Add("4x5", 19);
            count.Add("4x6", 23);
            count.Add("4x7", 27);
            count.Add("5x6", 29);
            count.Add("5x7", 34);
            return count;
        }
        private List<string> GetHorizontalOrientations()
        {
            List<string> orientations = new List<string>();

            // This order sets the order of commands within each group.
            orientations.Add("south");
            orientations.Add("east");
            orientations.Add("north");
            orientations.Add("west");
            return orientations;
        }
    }
}
