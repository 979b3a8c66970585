using System;
using System.Collections.Generic;

namespace Saitek.ProfileControl.StoredProfiles {
    /// <summary>
    /// A named command: the actions that run on press, while held and for the mouse.
    /// </summary>
    public class Command {
        public Command(string name) {
            this.Id = Guid.NewGuid();
            this.Name = name;
            this.ActionBlocks = new List<ActionBlock>();
        }

        public Guid Id { get; private set; }

        public string Name { get; set; }

        /// <summary>
        /// The OnPress actions play for as long as the control is held.
        /// </summary>
        public bool PlayBack { get; set; }

        public List<ActionBlock> ActionBlocks { get; private set; }

        /// <summary>
        /// Returns the block of that type, or null when the command has none.
        /// </summary>
        public ActionBlock GetActionBlock(ActionBlock.Type type) {
            return this.ActionBlocks.Find(b => b.BlockType == type);
        }
    }
}
