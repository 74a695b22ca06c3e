using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Reflection;

namespace DravoNia.Utility
{
	public abstract class PerfCounters : IDisposable
	{
		protected abstract string GetCategory();

		protected virtual IEnumerable<string> GetDefaultCounters()
		{
			// The defaults are the public static fields declared on the concrete type itself, such
			// as the two constants of ClrMemoryCounters. Each value is cast to string.
			return TypeUtil.GetFieldValues(GetType(), BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly)
				.Select(kvp => (string) kvp.Value).ToArray();
		}

		protected Dictionary<string, PerformanceCounter> lookup = new Dictionary<string, PerformanceCounter>();

		public string[] Counters
		{
			get;
			protected set;
		}

		public long this[string name]
		{
			get
			{
				// A name not in Counters throws KeyNotFoundException. The value is the raw sample,
				// not a computed rate.
				return lookup[name].NextSample().RawValue;
			}
		}

		protected void Init(Process p, int maxInstances, string[] addCounters)
		{
			string instanceName = QueryInstanceName(p, maxInstances);

			// addCounters must not be null. An empty params call is fine.
			Counters = GetDefaultCounters().Concat(addCounters).ToArray();
			foreach(string counter in Counters)
				lookup[counter] = new PerformanceCounter(GetCategory(), counter, instanceName);
		}

		public void Dispose()
		{
			if(lookup != null)
				foreach(PerformanceCounter ctr in lookup.Values)
					ctr.Dispose();
		}

		//Because we are in a sandbox, we can't query process instance ID with System.Diagnostics.CurrentProcess.ID.
		//The solution is to use each counter's Process ID value to compare with known process ID.
		public static string QueryInstanceName(Process p, int maxInstances)
		{
			string instanceName = null;

			CancellationTokenSource cts = new CancellationTokenSource();
			// The one-shot 20 s timer cancels the loop. After that no further instance is started
			// and Parallel.For throws OperationCanceledException.
			ParallelOptions pOpt = new ParallelOptions() { CancellationToken = cts.Token };

			//Stop before trying next instance of Performance counter - 20s sound reasonble timeout
			using(new Timer(delegate
			{
				cts.Cancel();
			},null,20000, -1))
				Parallel.For(0, maxInstances, pOpt, (i, loopState) =>
				{
					// Instances are tried as "tool", "tool#1", "tool#2" and so on, up to
					// maxInstances - 1.
					string name = Path.GetFileNameWithoutExtension(p.MainModule.FileName);
					if(i > 0)
						name += "#" + i;
					using(PerformanceCounter ctr = new PerformanceCounter(".NET CLR Memory", "Process ID", name, true))
					{
						//Can return 0 because the counter is not initialized yet.
						//Name is also not guaranteed to be ready because it is based on AppDomain, and we apparently wait too early.
						//Writing garbage back here does not help, so the only reliable way I found is this.
						long counterVal = 0;
						try
						{
							// This polls every 15 ms until the counter reports a nonzero ID. An
							// InvalidOperationException ends polling with 0, which never equals a
							// real process ID here.
							while(true)
							{
								counterVal = ctr.NextSample().RawValue;
								if(counterVal > 0)
									break;
								Thread.Sleep(15);
							}
						}
						catch(InvalidOperationException)
						{
							//Ignore potential InvalidOperationException
						}
						if(counterVal == p.Id)
						{
							instanceName = name;
							// Stop only keeps later indices from starting. Iterations already
							// running still finish.
							loopState.Stop();
						}
					}
				});

			return instanceName;
		}
	}

	public class ClrMemoryCounters : PerfCounters
  {
		public const string CounterBytesInAllHeaps = "# Bytes in all Heaps";
		public const string CounterLargeObjectHeapSize = "Large Object Heap size";

		public ClrMemoryCounters(params string[] addCounters)
		{
			// With maxInstances 1, only the unsuffixed instance name is tried.
			Init(Process.GetCurrentProcess(), 1, addCounters);
		}

    public ClrMemoryCounters(Process p, int maxInstances, params string[] addCounters)
    {
      Init(p, maxInstances, addCounters);
    }

    protected override string GetCategory()
		{
			return ".NET CLR Memory";
		}

		public long BytesInAllHeaps
		{
			get
			{
				return this[CounterBytesInAllHeaps];
			}
		}

		public long BytesInLargeObjectHeap
		{
			get
			{
				return this[CounterLargeObjectHeapSize];
			}
		}

    public int BytesInAllHeapsMB
    {
      get
      {
        // MB here means 1e6 bytes. Math.Round rounds halves to even, so 2,500,000 gives 2 and
        // 3,500,000 gives 4.
        return (int)Math.Round(BytesInAllHeaps / 1e6);
      }
    }

    public int BytesInLargeObjectHeapMB
    {
      get
      {
        return (int) Math.Round(BytesInLargeObjectHeap/1e6);
      }
    }
  }
}
