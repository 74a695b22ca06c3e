using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Transactions;
using DravoNia.Utility;

namespace DravoNia.Utility
{
  /// <summary> A least recently used cache.
  /// </summary>
  public class Cache<K, V> : ICache
  {
    /// <summary>
    /// All events are raised while the cache lock is held; handlers run under that lock.
    /// </summary>
    public event EventHandler<CacheEventArgs> Hit, Miss, Insertion, Removal;

    //// explicit implementation forced by language rules for methods with the same name
    Type ICache.KeyType { get => typeof(K); }
    Type ICache.ValueType { get => typeof(V); }

    #region Properties
    protected LinkedList<K> mru = new LinkedList<K>();
    protected Dictionary<K, CacheEntry<K, V>> cache = new Dictionary<K, CacheEntry<K, V>>();
    /// <summary>
    /// -1 (or any value up to 0) means no count limit; likewise for the cost limits. MaxValue means
    /// no age limit.
    /// </summary>
    protected int maxCount = -1;
    protected TimeSpan maxAge = TimeSpan.MaxValue;
    protected int maxTotalCost = -1;
    protected int targetCount = -1;
    protected TimeSpan targetAge = TimeSpan.MaxValue;
    protected int targetTotalCost = -1;
    protected int gcThreshold = int.MaxValue; //// avoid forcing GC unless explicitly requested

    //// non-public to avoid frequent manual manipulation of these values by app (to avoid confusing), but we want them to be obtainable by app to be started/ended easily
    protected int trimSuspend;
    protected bool needTrim;

    protected bool txSuspend;
    protected bool spillingSuspend;

    /// <summary>
    /// Sum of costs of removed entries since the last GC check, compared against gcThreshold.
    /// </summary>
    protected int removed; //// removed counter for triggering GC
    protected int lastGen2RunCount = int.MaxValue;
    protected int totalCost;
    public bool Enabled { get => !this.disabled; set => this.disabled = !value; } //// can disable caching manually
    protected bool disabled;
    protected bool disposeRemoved;

    protected CacheStats stats = new CacheStats();
    protected DefaultCosts defaultCostPolicy;
    protected int defaultCost;
    protected int lastCost;
    //// methods should lock if they combine setting with some action

    public int MaxCount { get => this.maxCount; set { this.maxCount = value; Trim(); } }
    /// <summary>
    /// Trimming reduces to the target rather than just under the max, so it does not run on every
    /// insert; an unset (&lt;=0) target falls back to the max.
    /// </summary>
    public int TargetCount { get => this.targetCount > 0 ? this.targetCount : this.maxCount; set => this.targetCount = value; }
    /// <summary>
    /// Assigning MaxValue skips the trim since nothing can be older than that.
    /// </summary>
    public TimeSpan MaxAge { get => this.maxAge; set { this.maxAge = value > TimeSpan.Zero ? value : TimeSpan.Zero; if ( this.maxAge != TimeSpan.MaxValue ) Trim(); } } //// ignore (and convert to zero) negative, but store (and don't trim in) MaxValue
    public TimeSpan TargetAge { get => this.targetAge != TimeSpan.MaxValue ? this.targetAge : this.maxAge; set => this.targetAge = value > TimeSpan.Zero ? value : TimeSpan.Zero; } //// ignore negative, store MaxValue
    public int MaxTotalCost { get => this.maxTotalCost; set { this.maxTotalCost = value; Trim(); } }
    public int TargetTotalCost { get => this.targetTotalCost > 0 ? this.targetTotalCost : this.maxTotalCost; set => this.targetTotalCost = value; }
    public int Count { get => this.cache.Count; }
    /// <summary>Get the last access time of the least recently accessed entry.</summary>
    private DateTime Oldest { get => this.mru.Count > 0 && this.cache.TryGetValue( this.mru.Last.Value, out var e ) ? e.Access : DateTime.MaxValue; }
    /// <summary>Get the last access time of the most recently accessed entry.</summary>
    private DateTime Newest { get => this.mru.Count > 0 && this.cache.TryGetValue( this.mru.First.Value, out var e ) ? e.Access : DateTime.MaxValue; }
    /// <summary>Get staleness - time since last acccess, of the least recently accessed entry.</summary>
    private TimeSpan Staleness { get => this.mru.Count > 0 && this.cache.TryGetValue( this.mru.Last.Value, out var e ) ? DateTime.UtcNow - e.Access : TimeSpan.Zero; }
    /// <summary>Get freshness - time since last acccess, of the most recently accessed entry.</summary>
    private TimeSpan Freshness { get => this.mru.Count > 0 && this.cache.TryGetValue( this.mru.First.Value, out var e ) ? DateTime.UtcNow - e.Access : TimeSpan.Zero; }
    public int TotalCost { get => this.totalCost; }
    /// <summary>
    /// Shorthand for Get/Insert.
    /// </summary>
    public V this[K key] { get => this.GetValue( key, out var v ) ? v : default( V ); set => this.Insert( key, value ); }

    /// <summary> Auto-dispose removed/replaced values if they are <see cref="IDisposable"/>.  Ignored if arbitrary types of values.</summary>
    public bool DisposeRemoved { get => this.disposeRemoved; set => this.disposeRemoved = value; }
    public DefaultCosts DefaultCostPolicy { get => this.defaultCostPolicy;  set => this.defaultCostPolicy = value; }
    public int DefaultCost { get => this.defaultCost; set => this.defaultCost = value; }
    //// gc force trigger manipulation
    /// <summary>Set the collection threshold, once the cost of removed entries exceeds it a full memory release (GC.Collect in fact) is forced.</summary>
    public int GcThreshold { get => this.gcThreshold; set => this.gcThreshold = value; }
    public bool SuspendTrimDuringTx { get => this.txSuspend;  set => this.txSuspend = value; }
    /// <summary>
    /// Trimming is also paused while an ambient transaction is active, if SuspendTrimDuringTx is
    /// set.
    /// </summary>
    public bool IsTrimSuspended { get => this.trimSuspend > 0 || ( this.txSuspend && Transaction.Current != null ); }
    public bool SpillWhenTrimSuspended { get => this.spillingSuspend; set => this.spillingSuspend = value; }
    public CacheStats History { get => this.stats; }
    #endregion

    #region Constructor/Unhook
    public Cache()
    {
      //// allow for monitoring caches that got created before the monitor
      ICacheAdmin ca = CallContext.GetData( "CacheAdmin" ) as ICacheAdmin;
      // Caches created after a monitor is registered on this call path show up in it
      // automatically.
      if (ca != null) ca.Add( this );
    }

    public Cache( int maxCount, int targetCount, TimeSpan maxAge, TimeSpan targetAge, int maxTotalCost, int targetTotalCost )
      : this()
    {
      this.MaxCount = maxCount;
      this.TargetCount = targetCount;
      this.MaxAge = maxAge;
      this.TargetAge = targetAge;
      this.MaxTotalCost = maxTotalCost;
      this.TargetTotalCost = targetTotalCost;
    }
    #endregion

    [MethodImpl( MethodImplOptions.Synchronized )]
    TimeSpan ICache.GetStaleness()
    {
      return this.Staleness;
    }

    [MethodImpl( MethodImplOptions.Synchronized )]
    TimeSpan ICache.GetFreshness()
    {
      return this.Freshness;
    }

    #region methods
    [MethodImpl( MethodImplOptions.Synchronized )]
    public void Unhook()
    {
      ICacheAdmin ca = CallContext.GetData( "CacheAdmin" ) as ICacheAdmin;
      if ( ca != null ) ca.Remove( this );
    }

    /// <returns>True if contained within the cache.</returns>
    [MethodImpl( MethodImplOptions.Synchronized )]
    public bool Contains( K key ) { return this.cache.ContainsKey( key ); }

    [MethodImpl( MethodImplOptions.Synchronized )]
    public bool GetValue( K key, out V value )
    {
      // When disabled, every lookup misses without counting a miss or raising an event.
      if (disabled) { value = default( V ); return false;} //// fallthrough with empty
      if ( this.cache.TryGetValue( key, out var entry ) )
      {
        stats.Hits++;
        Promote( entry );
        value = entry.Value;
        Hit?.Invoke( this, new CacheEventArgs( key, entry.Access, entry.Cost ) );
        return true;
      }
      stats.Misses++;
      value = default( V );
      Miss?.Invoke( this, new CacheEventArgs( key, DateTime.UtcNow, 0 ) );
      return false;
    }
    #region modifiers
    /// <summary> 
    /// Replace a value, or do not add it if it is missing from cache - ignore the call.  Use <see cref="Insert(K,V)"/> to do such.
    /// </summary>
    public void Replace( K key, V value ) { Replace( key, value, 0 ); }
    /// <summary> 
    /// Replace a value, or do not add it if it is missing from cache - ignore the call.  Use <see cref="Insert(K,V,int)"/> to do such.
    /// </summary>
    [MethodImpl( MethodImplOptions.Synchronized )]
    public void Replace( K key, V value, int cost )
    {
      // Disabling turns Replace into removal so stale values are not served after re-enabling.
      if (disabled) { @remove(key); return; }
      if ( this.cache.TryGetValue( key, out var entry ) ) replace( entry, value, cost );
    }

    protected void replace( CacheEntry<K, V> entry, V value, int cost )
    {
      int diff = cost - entry.Cost;
      // Under suspended trimming with spilling on, a replacement that would exceed a limit drops
      // the entry entirely, old value included.
      if ( ShouldSpill( diff ) ) { @remove( entry ); return; } //// local code dup, but faster this way - notice this spillover is unusual, old value would disappear as well
      this.totalCost += diff;
      lastCost = cost;
      entry.Value = value;
      entry.Cost = cost;
      Promote( entry );

      stats.Replaced++;
      stats.ReplacedCostDifference += diff;
      stats.MaxSize = Math.Max( stats.MaxSize, this.TotalCost );
      Insertion?.Invoke( this, new CacheEventArgs( entry.Key, entry.Access, diff ) );
      Trim();
    }

    /// <summary>
    /// Not synchronized itself; lastCost is read before taking the lock in the three-argument
    /// Insert, so concurrent inserts may see another's cost.
    /// </summary>
    public void Insert( K key, V value )
    {
      if (disabled) return;
      //// if custom policy chooses how much memory may be consumed for the new key, give it a chance to decide:
      var cost = 0;
      switch ( this.defaultCostPolicy )
      {
        case DefaultCosts.Fixed: cost = this.defaultCost; break;
        case DefaultCosts.SameAsLast: cost = this.lastCost; break;
      }
      this.Insert( key, value, cost );
    }

    [MethodImpl( MethodImplOptions.Synchronized )]
    public void Insert( K key, V value, int cost )
    {
      if (disabled) return;
      // An existing key is replaced in place, keeping its LRU node.
      if ( this.cache.TryGetValue( key, out var entry ) ) { replace(entry, value, cost); return; }
      // A spilled new entry is silently not stored and raises no event.
      if ( !ShouldSpill( cost ) ) //// notice: we dont increment cost for unique entry beyond capacity here
      {
        this.totalCost += cost;
        lastCost = cost;
        LinkedListNode<K> mruEntry = this.mru.AddFirst( key );
        entry = new CacheEntry<K, V>( key, value, DateTime.UtcNow, cost, mruEntry );
        this.cache.Add( key, entry );

        //// stats
        stats.Inserted++;
        stats.InsertedCosts += cost;
        stats.MaxCount = Math.Max( stats.MaxCount, this.cache.Count );
        stats.MaxSize = Math.Max( stats.MaxSize, this.TotalCost );

        Insertion?.Invoke(this, new CacheEventArgs(entry.Key, entry.Access, cost));

        // The just-inserted entry is kept even if its cost alone exceeds the target, otherwise a
        // large item could never be cached.
        bool leaveOne = true;
        Trim( leaveOne );
      }
    }

    /// <summary>
    /// Spilling applies only while trimming is suspended; it stands in for trimming by refusing
    /// items that would push over a limit.
    /// </summary>
    protected bool ShouldSpill( int cost ) { return (IsTrimSuspended && spillingSuspend && ((maxCount > 0 && cache.Count >= maxCount) || (maxTotalCost > 0 && TotalCost + cost > maxTotalCost))); }

    /// <summary>
    /// Move an entry to the head/MRU of the list, given key.  Note that calls to <see cref="Replace(K,V,int)"/> and <see cref="GetValue"/> call Promote internally and update LRU ordering.
    /// </summary>
    [MethodImpl( MethodImplOptions.Synchronized )]
    public void Promote( K key )
    {
      CacheEntry<K, V> entry;
      if ( this.cache.TryGetValue( key, out entry ) ) Promote( entry );
    }

    protected void Promote( CacheEntry<K, V> entry )
    {
      if ( entry != null )
      {
        entry.Access = DateTime.UtcNow;
        if ( entry.MruEntry != null )
        {
          // The node is reused rather than reallocated, keeping entry.MruEntry valid.
          this.mru.Remove( entry.MruEntry );
          this.mru.AddFirst( entry.MruEntry );
        }
        else
        {
          //// should never be the case 
          this.mru.AddFirst( entry.Key );
          entry.MruEntry = this.mru.First;
        }
      }
    }

    [MethodImpl( MethodImplOptions.Synchronized )]
    protected void Trim( bool leaveOne = false )
    {
      // The request is remembered and run when the last ResumeTrim arrives.
      if ( this.IsTrimSuspended ) { this.needTrim = true; return; }
      if ( this.maxCount > 0 && Count > this.maxCount )
      {
        // A target of 0 empties the cache in one step.
        if ( this.TargetCount == 0 ) { this.Clear(); return; }
        var count = Count - this.TargetCount;
        for ( var i = 0; i < count; i++ )
        {
          LinkedListNode<K> lru = this.mru.Last;
          if ( lru != null ) @remove( lru.Value );
          else { this.Clear(); return; }
        }
      }
      // Only the least recently used entry needs checking, since it is the stalest.
      if ( this.maxAge < TimeSpan.MaxValue && this.Staleness > this.maxAge )
      {
        // Removal continues from the tail until the stalest entry is within TargetAge; e.g. max 10
        // min, target 5 min removes everything idle longer than 5 min.
        if ( this.TargetAge == TimeSpan.Zero ) { this.Clear(); return; }
        while ( this.Staleness > this.TargetAge )
          @remove( this.mru.Last.Value );
      }
      if ( this.maxTotalCost > 0 && TotalCost > this.maxTotalCost )
      {
        if ( this.TargetTotalCost == 0 ) { this.Clear(); return; }
        int overage = TotalCost - this.TargetTotalCost;
        while ( overage > 0 && ( !leaveOne || Count > 1 ) )
        {
          LinkedListNode<K> lru = this.mru.Last;
          // Zero-cost entries count as 1 so the loop ends; e.g. overage 3 with all-zero costs
          // removes three entries.
          if ( lru != null ) overage -= Math.Max(1,@remove( lru.Value ).Cost ); //// otherwise it could become endless loop
          else { this.Clear(); return; }
        }
      }
    }

    /// <summary>
    /// Remove a key.
    /// </summary>
    /// <returns>True if an entry was removed, false if new entry or noop.</returns>
    [MethodImpl( MethodImplOptions.Synchronized )]
    public bool Remove( K key ) { return @remove( key ) != null; }

    protected CacheEntry<K, V> @remove( K key )
    {
      this.cache.TryGetValue( key, out var entry );
      if ( entry != null ) @remove( entry );

      return entry;
    }

    protected void @remove( CacheEntry<K, V> entry )
    {
      this.mru.Remove( entry.MruEntry );
      this.cache.Remove( entry.Key );
      this.totalCost -= entry.Cost;
      // Values are disposed after unlinking, so Removal handlers receive only the key, time and
      // cost.
      if ( this.disposeRemoved && entry.Value is IDisposable ) ( (IDisposable)entry.Value ).Dispose();

      //// stats
      this.stats.Removed++;
      this.stats.RemovedAges += DateTime.UtcNow - entry.Access;
      this.stats.RemovedCosts += entry.Cost;

      Removal?.Invoke( this, new CacheEventArgs( entry.Key, entry.Access, entry.Cost ) );

      this.removed += entry.Cost;
      // Once removed cost exceeds the threshold, a full collection is forced only if no gen-2
      // collection happened since the last check; otherwise the count of those that ran is
      // recorded.
      if ( this.removed > this.gcThreshold )
      {
        this.removed = 0;
        if ( GC.CollectionCount(2) <= this.lastGen2RunCount ) //// a gen-2 run has not been done since last time
        {
          Runtime.GCFullCollect(); //// compact memory, remove empty ends of heap
          stats.GcForced++;
        }
        else stats.GcUnforced += GC.CollectionCount(2) - this.lastGen2RunCount; //// a gen2 run has been done since last time
        this.lastGen2RunCount = GC.CollectionCount(2);
      }
    }

    [MethodImpl( MethodImplOptions.Synchronized )]
    public void Clear()
    {
      // Stats are updated here in bulk because Clear does not go through @remove, so per-entry
      // Removal events are not raised; one summary event follows.
      var removed = this.cache.Count;
      if ( removed == 0 ) return;

      stats.Removed += removed;
      var now = DateTime.UtcNow;
      foreach (CacheEntry<K, V> e in this.cache.Values)
        stats.RemovedAges += now - e.Access;
      stats.RemovedCosts += this.TotalCost;

      int totalCost = this.totalCost;
      // Captured before clearing, since Oldest reads the list being emptied.
      DateTime oldest = this.Oldest;
      if ( this.disposeRemoved ) foreach ( CacheEntry<K, V> entry in this.cache.Values )
          if ( entry.Value is IDisposable ) ( (IDisposable)entry.Value ).Dispose();

      this.mru.Clear();
      this.cache.Clear();
      this.totalCost = 0;
      // Clearing also cancels any pending trim suspension.
      trimSuspend = 0;

    Removal?.Invoke(this, new CacheEventArgs(removed, oldest, totalCost));
    }
    #endregion

    #region Query-esque
    /// <summary>
    /// A value of -1 is treated as unlimited.
    /// </summary>
    public void TrimCount( int count )
    {
      // Trims once to the given limit then restores the configured max, leaving the ongoing policy
      // unchanged; the trim goes down to TargetCount when one is set.
      int orig = this.maxCount;
      this.MaxCount = count;
      this.maxCount = orig;
    }
    /// <summary>
    /// A value of -1 is treated as unlimited.
    /// </summary>
    public void TrimCost( int cost )
    {
      int orig = this.maxTotalCost;
      this.MaxTotalCost = cost;
      this.maxTotalCost = orig;
    }
    #endregion

    public void Expire( TimeSpan age )
    {
      // Same one-shot pattern as TrimCount, using the age limits.
      var orig = this.maxAge;
      this.MaxAge = age;
      this.maxAge = orig;
    }
    /// <summary>
    /// Suspend trimming - call ResumeTrim once to resume.
    /// </summary>
    [MethodImpl( MethodImplOptions.Synchronized )]
    public void SuspendTrim()
    {
      this.trimSuspend++;
    }

    /// <summary> Calls to ResumeTrim() must match calls to SuspendTrim().  If there are no matching calls to SuspendTrim(), ResumeTrim() is a noop.</summary>
    [MethodImpl( MethodImplOptions.Synchronized )]
    public void ResumeTrim()
    {
      // Extra calls beyond the matching count are ignored instead of driving the counter negative.
      if ( this.trimSuspend > 0 ) { if ( --this.trimSuspend == 0 && this.needTrim ) Trim(); }
      else this.trimSuspend = 0;
    }

    [MethodImpl( MethodImplOptions.Synchronized )]
    public string DumpInfo()
    {
      var b = new StringBuilder( "cache config:\n" );
      b.Append( "          max count = " ).Append( this.MaxCount == -1 ? "none\n" : this.MaxCount.ToString() + "\n" );
      b.Append( "       target count = " ).Append( this.TargetCount == -1 ? "none\n" : this.TargetCount.ToString() + "\n" );
      b.Append( "     max total cost = " ).Append( this.MaxTotalCost == -1 ? "none\n" : this.MaxTotalCost.ToString() + "\n" );
      b.Append( "  target total cost = " ).Append( this.TargetTotalCost == -1 ? "none\n" : this.TargetTotalCost.ToString() + "\n" );
      b.Append( "            max age = " ).Append( this.MaxAge == TimeSpan.MaxValue ? "none\n" : this.MaxAge.ToString() + "\n" );
      b.Append( "         target age = " ).Append( this.TargetAge == TimeSpan.MaxValue ? "none\n" : this.TargetAge.ToString() + "\n" );
      b.Append( stats.ToString() );

      b.AppendFormat( "cache info:\n" );
      b.AppendFormat( "       count = {0}\n", this.cache.Count );
      b.AppendFormat( "  total cost = {0}\n", this.TotalCost );
      b.AppendFormat( "      oldest = {0}\n", this.Staleness );
      b.AppendFormat("      newest = {0}\n", this.Freshness);
      return b.ToString();
    }
    #region types
    /// <summary>
    /// Cache entry storage.
    /// </summary>
    public class CacheEntry<K1, V1>
    {
      public K1 Key;
      public V1 Value;
      public DateTime Access;
      public int Cost;
      /// <summary>
      /// Stored so promotion and removal work without searching the list.
      /// </summary>
      internal LinkedListNode<K1> MruEntry;
      internal CacheEntry( K1 key, V1 value, DateTime access, int cost, LinkedListNode<K1> mruEntry )
      {
        this.Key = key;
        this.Value = value;
        this.Access = access;
        this.Cost = cost;
        this.MruEntry = mruEntry;
      }
    }
    public enum DefaultCosts
    {
      Fixed,
      SameAsLast
    }
    #endregion
    #region protected methods
    protected static LogMessenger Msg = new LogMessenger( "Cache", Level.Note );
    #endregion
    #endregion
  }
}
