/*
 * One typed group of a command's actions, kept in play order; Command.GetActionBlock returns the
 * first block of a given type.
 */
using System.Collections.Generic;

namespace Saitek.ProfileControl.StoredProfiles {
    public class ActionBlock {
        public enum Type {
            OnPress,
            Hold,
            Mouse
        }

        public ActionBlock(Type blockType) {
            this.BlockType = blockType;
            // Children starts out empty, and because its setter is private, callers can fill the
            // list but cannot replace it.
            this.Children = new List<Action>();
        }

        public Type BlockType { get; private set; }

        public List<Action> Children { get; private set; }

        public int Count {
            get {
                return this.Children.Count;
            }
        }
    }
}
