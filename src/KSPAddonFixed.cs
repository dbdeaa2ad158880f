/*
 * Extends KSPAddon with the addon's type and defines equality and hashing over startup, once and
 * that type. Two instances that differ only in type therefore compare as unequal.
 */
using System;
using UnityEngine;

namespace SellingSpace
{
    public class KSPAddonFixed : KSPAddon, IEquatable<KSPAddonFixed>
    {
        private readonly Type type;

        public KSPAddonFixed(Startup startup, bool once, Type type)
            : base(startup, once)
        {
            this.type = type;
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so a subclass instance never compares equal.
            if (obj.GetType() != GetType()) return false;
            return Equals((KSPAddonFixed) obj);
        }

        public bool Equals(KSPAddonFixed other)
        {
            if (once != other.once) return false;
            if (startup != other.startup) return false;
            if (type != other.type) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return startup.GetHashCode() ^ once.GetHashCode() ^ type.GetHashCode();
        }
    }
}
