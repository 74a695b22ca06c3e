/*
 * Tracks where one frame's pixel content lives in a store and lets frame states in different infos
 * share that content. Bindings that share content form a circular ring through Link, and Update
 * writes the same file, address, filter and sinks into every member. GetOwner finds the owner, the
 * member whose site's info owns the file. CreateAliasFor joins or extends the ring. RemoveRef,
 * Delete and Isolate go through Unlink, which splices a binding out and, through CopyOwnership,
 * gives whoever remains a freshly allocated frame. A filter makes a binding a sink computed from a
 * dependency frame, whose Sinks array lists its dependents; Resolve and Unsource turn those
 * results into stored content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging.Readers;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    /// <summary>
    /// Whereas FrameState is a frame-size rectangle slice of a FrameSegment's TimeStream, this class is such a slice of a content buffer.
    /// Some stores and filtered frame/sinks may be virtual with their content defined by filters.
    /// </summary>
    internal class FrameBinding
    {
        /// <summary>
        /// Upper bound on every walk along Link; exceeding it throws StorageException instead of
        /// looping forever on a damaged ring.
        /// </summary>
        const int LinkLimit = 1000000;

        internal FrameState Site;
        internal StoreInfo File;
        internal long Address;
        internal IFrameBindingFilter Filter;
        internal FrameBinding[] Sinks;
        /// <summary>
        /// Number of holders within the same info using this binding; RemoveRef deletes the binding
        /// when it drops to zero.
        /// </summary>
        internal int Refs;
        /// <summary>
        /// Next binding in the sharing ring, or null when unshared; in a ring of two each member
        /// points at the other.
        /// </summary>
        internal FrameBinding Link;  // Structured shared ownership: exactly one owner which writes to file.

        #region attributes

        /// <summary>
        /// Negative addresses print plainly. Up to 999999 the value is zero-padded in two groups of
        /// three, so 42 gives "000 042". Larger values are grouped by threes with leading spaces
        /// trimmed, so 1234567 gives "1 234 567".
        /// </summary>
        internal string AddressString { get { return Address.ToString(Address < 0 ? null : Address <= 999999L ? "000 000" : "### ### ### ### ### ### ###").TrimStart(); } }
        internal bool IsIndependent { get { return Refs <= 1 && Link == null && Sinks == null && Filter == null; } }
        /// <summary>
        /// An alias has no site, or refers to a file owned by an info other than its site's;
        /// GetOwner walks past aliases to reach the writer.
        /// </summary>
        internal bool IsAlias { get { return File != null && (Site == null || Site.Info != File.Owner); } }
        internal bool IsFileReadable { get { return File != null && File.Contains(Address); } }
        internal bool IsFast { get { return (Filter == null || Filter.IsFast) && (File == null || File.IsFast); } }
        internal bool IsCached { get { return Site != null && Cache.Contains(Address); } }

        /// <summary>
        /// Uses the site's info manager buffer, falls back to the file owner's when there is no
        /// site, and is null when there is neither.
        /// </summary>
        FrameCache Cache { get { return Site == null ? File == null ? null as FrameCache : File.Owner.Manager.Buffer : Site.Info.Manager.Buffer; } }

        #endregion

        #region construction and printing

        internal FrameBinding(FrameState site, StoreInfo file, long addr)
        {
            if (file == null || file.ReadOnly) throw new StorageException("All bindings must be writable.  Use a filter for accessing a readonly store.");
            Site = site;
            File = file;
            Address = addr;
            Refs = 1;
        }

        public override string ToString()
        {
            string ss = Site == null || Site.Info == null ? "Site=?" : string.Format("Site=#{0}", Site.Info.IDLabel);
            string links = Refs > 1 || Link != null ? string.Format(", Refs={0}, Links={1}", Refs, GetLinks().Count())  : "";
            // An address below 1 or a file with no owner marks the binding as unusable.
            if (Address < 1 || (File != null && File.Owner == null)) return string.Format("INVALID, {0}{1}", ss, links);
            string a = IsFileReadable ? string.Format("in #{0}: {1}", File.Owner.IDLabel, File.ToStringFlags()) : "[unsaved]";
            if (Filter != null) a += " [sink]";  if (Sinks != null) a += " [source]";
            if (Site == null || Site.Info == null || !Site.Info.Versioned) return string.Format("{0}{1} {2}, {3}{4}", IsAlias ? ">" : "", AddressString, a, ss, links);
            // For versioned infos the text adds the site's 1-based position among all versions,
            // their count, and the 1-based position of the current version.
            List<FrameState> all = Site.Info.GetAllOrdered();  int v = all.IndexOf(Site), n = all.Count, cur = all.IndexOf(Site.Info.Current) + 1;
            return string.Format("{0}{1} {2}, {3}:{4}/{5}(@{6}){7}", IsAlias ? ">" : "", AddressString, a, ss, v + 1, n, cur, links);
        }
        #endregion

        #region mutation, including copying workhorse CopyOwnership

        internal FrameBinding SetFilter(IFrameBindingFilter filter)
        {
            // The old filter is disconnected from the ring's owner and the new one connected to
            // it, then Update copies the filter to every member.
            if (Filter != null) Filter.Disconnect(GetOwner());
            Filter = filter;
            if (filter != null) filter.Connect(GetOwner());
            return Update(File, Address, Filter, Sinks);
        }

        internal void AddSink(FrameBinding sink) { Sinks = ArrayUtil.Extend(Sinks, sink); }
        internal void RemoveSink(FrameBinding sink) { Sinks = ArrayUtil.Remove(Sinks, sink, true); }

        private FrameBinding Update(StoreInfo file, long addr, IFrameBindingFilter filter, FrameBinding[] sinks)
        {
            // Starts here and follows Link until it returns here or hits null, so an unshared
            // binding updates only itself.
            FrameBinding b = this;  int max = LinkLimit;
            do { b.File = file; b.Address = addr; b.Filter = filter; b.Sinks = sinks; }
            while ((b = b.Link) != null && b != this && --max > 0);
            if (max == 0) throw new StorageException("Corrupt shared bindings detected");
            return this;
        }

        internal FrameBinding CreateAliasFor(FrameState site)
        {
            if (Site == null) return this;
            FrameBinding a;
            // A site in the same info just takes another reference on this binding.
            if (site.Info.ID == Site.Info.ID) { Refs++; return this; }
            a = Link;
            if (a != null)
            {
                int max = LinkLimit;
                do
                {
                    // Reuses the ring member already serving the requested info rather than adding
                    // a second one.
                    if (site.Info.ID == a.Site.Info.ID) { a.Refs++; return a; }
                    if ((a = a.Link) == null || --max == 0) throw new StorageException("Corrupt shared bindings detected");
                }
                while (a != this);
                a = Link;
            }
            // With no match, a new binding for the site is inserted right after this one; with no
            // ring yet, its Link points back here, forming a ring of two.
            if (a == null) a = this;
            (Link = new FrameBinding(site, File, Address)).Filter = Filter;  Link.Sinks = Sinks;  Link.Link = a;  return Link;
        }

        /// <summary>
        /// Yields each other ring member once, starting at Link and stopping on return to this
        /// binding; yields nothing when unshared.
        /// </summary>
        internal IEnumerable<FrameBinding> GetLinks() {
            if (Link != null) { int max = LinkLimit;  FrameBinding b = Link;
                do
                {
                    yield return b;
                    if ((b = b.Link) == null || --max == 0) throw new StorageException("Corrupt shared bindings detected");
                }
                while (b != this);
            }
        }

        /// <summary>
        /// Returns null if the ring holds only aliases or is broken by a null link.
        /// </summary>
        internal FrameBinding GetOwner() { int max = LinkLimit;  FrameBinding b = this;
            while (b.IsAlias) if ((b = b.Link) == null || b == this) return null;  else if (--max == 0) throw new StorageException("Corrupt shared bindings detected");
            return b;
        }

        /// <summary>
        /// True when b is this binding or is reached from it through Link before the ring closes.
        /// </summary>
        internal bool IsLinkedWith(FrameBinding b) { int max = LinkLimit;  FrameBinding l = this;
            while (l != b) if ((l = l.Link) == null || l == this) return false;  else if (--max == 0) throw new StorageException("Corrupt shared bindings detected");
            return true;
        }

        /// <summary>
        /// When Refs is already zero, returns false and changes nothing.
        /// </summary>
        internal bool RemoveRef() { return Refs > 0 && --Refs == 0 ? Delete() : false; }

        /// <summary>
        /// Unlink subtracts one for the freed file, so this is true when that outweighs the copies
        /// and sink resolutions the removal caused.
        /// </summary>
        internal bool Delete() { return Unlink(true) < 0; /* It should no longer be referenced by a FrameState. */ }

        /// <summary>
        /// True when isolating needed at least one copy or filter resolution.
        /// </summary>
        internal bool Isolate() { return Unlink(false) > 0; }

        int Unlink(bool andDelete)
        {
            int unsaved = 0;
            if (Link != null)
            {
                // The binding is cut out: l is the member pointing back here and is joined to o;
                // if o was the only other member, its link is cleared.
                FrameBinding o = Link;
                Link = null;
                int max = LinkLimit;
                FrameBinding l; for (l = o;  l.Link != this; ) if ((l = l.Link) == null || --max == 0) throw new StorageException("Corrupt shared bindings detected");
                if (l == o) o.Link = null;
                else l.Link = o;
                // A deleted alias just forgets the shared frame. An isolated alias gets its own
                // copy. An owner hands its frame, filter and sinks to o so the rest of the ring
                // keeps valid content.
                if (IsAlias)
                    if (andDelete) Update(null, -1L, null, null);
                    else unsaved += CopyOwnership(o, this, false, false);
                else unsaved += CopyOwnership(this, o, true, andDelete);
            }
            unsaved += Unsource();
            if (andDelete)
            {
                SetFilter(null);
                // Freeing the file counts against unsaved, which is what Delete tests for.
                if (File != null) { File.Delete(Address);  unsaved--; }
            }
            else if (Filter != null) { Resolve();  unsaved++; }  // Move a possibly nonfast filter result to save RAM.
            return unsaved;
        }

        /// <summary>
        /// Gives dst and its ring a new frame from dst's info. With patch, a filter that depends on
        /// another frame moves from src to dst and dst is re-registered as that frame's sink. Any
        /// sinks also move, and each sink's filter is pointed at dst. Pixels are copied and 1
        /// returned only when dst ends up unfiltered.
        /// </summary>
        static int CopyOwnership(FrameBinding src, FrameBinding dst, bool patch, bool readMin)
        {
            // When removing an owner, another link should become the writer, but any of them might be virtual with filters and/or sinks.
            dst.Filter = null;  dst.Sinks = null;
            if (patch)
            {
                IFrameBindingFilter sf = src.Filter;
                if (sf != null && sf.DependencyFrame != null) { dst.Filter = sf;  src.Filter = null;  sf.DependencyFrame.RemoveSink(src);  sf.DependencyFrame.AddSink(dst); }
                if (src.Sinks != null)
                {
                    dst.Sinks = src.Sinks;  src.Sinks = null;
                    foreach (FrameBinding b in dst.Sinks) b.Filter.DependencyFrame = dst; // each sink has a filter depending on its source
                }
            }
            int unsaved = 0;
            FrameBinding newF = dst.Site.Info.AllocateFrame();  // No need to unlink yet, since it's not freed and is effectively an alias.
            if (dst.Filter == null) { dst.Cache.Copy(src, newF, dst.Site.Dims, readMin);  unsaved = 1; } // also transfers back in
            // Update runs from dst, so every binding still in dst's ring moves to the new frame.
            dst.Update(newF.File, newF.Address, dst.Filter, dst.Sinks);
            return unsaved;
        }

        /// <summary>
        /// Resolves every sink, drops the array and returns how many sinks there were.
        /// </summary>
        int Unsource()
        { if (Sinks == null) return 0;  int n = Sinks.Length;
            // Removal and reference counting of all sink dependencies.  Do not deference them since you may wish to transfer it to saved memory via Resolve.
            foreach (FrameBinding b in Sinks) b.Resolve();
            Sinks = null;  return n;
        }
        #endregion

        /// <summary>
        /// Resolves the filter of the ring's owner, which need not be this binding.
        /// </summary>
        internal FrameBinding Resolve() { Cache.ResolveFilter(GetOwner());  return this; }
    }
}
