/*
 * Provides cross-process locks built on named system mutexes: constructing a scope waits for the
 * mutex and throws LockException on timeout or error, while TryEnter reports failure by returning
 * false. WaitOne creates or opens the mutex with full control for the world account, waits on it,
 * and records whether it already existed or was abandoned by its last owner. File and directory
 * scopes derive the mutex name from the full path, so every process naming the same path shares
 * one lock. Disposing releases and closes the mutex, and a second Dispose does nothing.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Runtime.Serialization;

namespace DravoNia.Utility {
	/// <summary>
	/// Manages multi-thread/-process locking through using a system global mutex for all thread to wait on in the scope, avoiding lock-all.
	/// </summary>
	public class SystemLockScope : IDisposable {
		/// <summary>
		/// Stays null when the parameterless constructor is used; Dispose skips release in that
		/// case.
		/// </summary>
		protected Mutex Handle; // disposing a mutex releases same-thread locks also (i.e. locks aren't nestable)

		public string Name { get; protected set; }
		/// <summary>
		/// True when the mutex already existed under this name when it was opened, whether or not
		/// anyone held it.
		/// </summary>
		public bool AcquiredExisting { get; protected set; }
		/// <summary>
		/// True when the wait ended with AbandonedMutexException; this thread still owns the mutex
		/// in that case.
		/// </summary>
		public bool AcquiredAbandoned { get; protected set; }
		public bool IsDisposed { get; protected set; }

		protected SystemLockScope() { } // for serialization, inheritors

		protected SystemLockScope(Mutex handle, string name, bool existing, bool abandoned) {
			Handle = handle;
			Name = name;
			AcquiredExisting = existing;
			AcquiredAbandoned = abandoned;
		}

		public override string ToString() {
			return string.Format("{0}{1}{2}: {3}", GetType().Name, IsDisposed ? " [DISPOSED]" : "", AcquiredAbandoned ? " [existing/abandonded]" : AcquiredExisting ? " [existing]" : "", Name);
		}

		/// <summary>
		/// Any error from WaitOne becomes a LockException wrapping it, and a false result becomes a
		/// timeout LockException; the fields are set only on success.
		/// </summary>
		protected void Init(string name, int millisecondsTimeout) {
			Mutex handle;
			bool existing, abandoned;
			bool ok;
			try {
				ok = WaitOne(name, millisecondsTimeout, out handle, out existing, out abandoned);
			}
			catch (Exception e) {
				throw new LockException(e);
			}
			if (ok) {
				Handle = handle;
				Name = name;
				AcquiredExisting = existing;
				AcquiredAbandoned = abandoned;
			}
			else throw new LockException(millisecondsTimeout);
		}

		/// <summary>
		/// A timeout of 0 tests the mutex once without waiting, so a lock held elsewhere throws at
		/// once with the held-elsewhere message.
		/// </summary>
		public SystemLockScope(string name, int millisecondsTimeout = 0) {
			Init(name, millisecondsTimeout);
		}

		public void Dispose() {
			if (Handle != null && !IsDisposed) {
				// The flag is set before releasing, so a later call does not release again even if
				// ReleaseMutex threw.
				IsDisposed = true;
				Handle.ReleaseMutex();
				Handle.Dispose(); // this doesn't force rethrow of other pending exceptions
			}
		}

		/// <summary>
		/// Swallows every exception, including mutex creation errors, and returns false with
		/// acquired left null.
		/// </summary>
		public static bool TryEnter(string name, int millisecondsTimeout, out SystemLockScope acquired) {
			acquired = null;
			try {
				Mutex handle;
				bool existing, abandoned;
				if (WaitOne(name, millisecondsTimeout, out handle, out existing, out abandoned)) {
					acquired = new SystemLockScope(handle, name, existing, abandoned);
					return true;
				}
			}
			catch { }
			return false;
		}

		public static bool WaitOne(string name, int millisecondsTimeout,
			out Mutex handle, out bool existing, out bool abandoned
			) {
			handle = null;
			existing = false;
			abandoned = false;
			MutexSecurity access = new MutexSecurity();
			// The world access rule lets processes under other accounts open the same named mutex.
			access.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow)); // World account
			bool newMutex;
			// Created without initial ownership, so ownership comes only from the wait below.
			handle = new Mutex(false, name, out newMutex, access);
			existing = !newMutex;
			try {
				// wait for signal
				if (!handle.WaitOne(millisecondsTimeout)) {
					// On timeout the handle is closed and cleared here, so the caller gets nothing
					// to release.
					handle.Dispose();
					handle = null;
					return false;
				}
			}
			catch (AbandonedMutexException) {
				// An abandoned mutex still passes ownership to this thread, so this counts as
				// acquired and falls through to return true.
				abandoned = true;
			}
			catch {
				// Other failures close the handle before rethrowing so it is not left open.
				handle.Dispose();
				handle = null;
				throw;
			}
			return true;
		}
	}

	/// <summary>
	/// A lock on the specified filesystem path.
	/// </summary>
	public sealed class FileLockScope : SystemLockScope {
		public FileInfo File { get; private set; }
		/// <summary>
		/// Sets the fields directly; only the parameterless base constructor runs, so no second
		/// wait happens.
		/// </summary>
		private FileLockScope(FileInfo file, Mutex handle, string name, bool existing, bool abandoned) {
			File = file;
			Handle = handle;
			Name = name;
			AcquiredExisting = existing;
			AcquiredAbandoned = abandoned;
		}
		public FileLockScope(string path, int millisecondsTimeout = 0)
			: this(new FileInfo(path), millisecondsTimeout) { }
		/// <summary>
		/// The mutex name comes from FileUtil.ConvertPathToFileName of the full path, so relative
		/// and absolute paths that resolve to one FullName give the same name.
		/// </summary>
		public FileLockScope(FileInfo file, int millisecondsTimeout = 0)
			: base(FileUtil.ConvertPathToFileName(file.FullName), millisecondsTimeout) { }

		public static bool TryEnter(string path, int millisecondsTimeout, out FileLockScope acquired) {
			return TryEnter(new FileInfo(path), millisecondsTimeout, out acquired);
		}
		/// <summary>
		/// Same as SystemLockScope.TryEnter but keeps the FileInfo; any exception, including one
		/// from name conversion, yields false.
		/// </summary>
		public static bool TryEnter(FileInfo file, int millisecondsTimeout, out FileLockScope acquired) {
			acquired = null;
			try {
				string name = FileUtil.ConvertPathToFileName(file.FullName);
				Mutex handle; bool existing, abandoned;
				if (WaitOne(name, millisecondsTimeout, out handle, out existing, out abandoned)) {
					acquired = new FileLockScope(file, handle, name, existing, abandoned);
					return true;
				}
			}
			catch { }
			return false;
		}

	}

	/// <summary>
	/// A lock on the specified filesystem path.
	/// </summary>
	public sealed class DirectoryLockScope : SystemLockScope {
		public DirectoryInfo Directory { get; private set; }
		private DirectoryLockScope(DirectoryInfo directory, Mutex handle, string name, bool existing, bool abandoned) {
			Directory = directory;
			Handle = handle;
			Name = name;
			AcquiredExisting = existing;
			AcquiredAbandoned = abandoned;
		}
		public DirectoryLockScope(string path, int millisecondsTimeout = 0)
			: this(new DirectoryInfo(path), millisecondsTimeout) { }
		/// <summary>
		/// Names the mutex from the directory's full path, the same way FileLockScope does.
		/// </summary>
		public DirectoryLockScope(DirectoryInfo directory, int millisecondsTimeout = 0)
			: base(FileUtil.ConvertPathToFileName(directory.FullName), millisecondsTimeout) { }

		public static bool TryEnter(string path, int millisecondsTimeout, out DirectoryLockScope acquired) {
			return TryEnter(new DirectoryInfo(path), millisecondsTimeout, out acquired);
		}
		public static bool TryEnter(DirectoryInfo directory, int millisecondsTimeout, out DirectoryLockScope acquired) {
			acquired = null;
			try {
				string name = FileUtil.ConvertPathToFileName(directory.FullName);
				Mutex handle; bool existing, abandoned;
				if (WaitOne(name, millisecondsTimeout, out handle, out existing, out abandoned)) {
					acquired = new DirectoryLockScope(directory, handle, name, existing, abandoned);
					return true;
				}
			}
			catch { }
			return false;
		}
	}

	/// <summary>
	/// Exception for failure to acquire a lock.
	/// </summary>
	[Serializable]
	public class LockException : Exception {
		public readonly static string DefaultMessage = "Unable to acquire lock.";
		public readonly int? MillisecondsTimeout = null;

		/// <summary>
		/// A null timeout gives the generic message, a positive one says the wait timed out, and
		/// zero or a negative value says the lock is held elsewhere.
		/// </summary>
		public LockException(int? millisecondsTimeout = null) : base(millisecondsTimeout == null ? DefaultMessage : millisecondsTimeout.Value > 0 ? "Timed out after lock requested" : "Lock held by another thread or process") { MillisecondsTimeout = millisecondsTimeout; }

		public LockException(Exception innerException) : base("Error occurred attempting to acquire lock.", innerException) { }

		public LockException(string message, int? millisecondsTimeout, Exception innerException) : base(message, innerException) { MillisecondsTimeout = millisecondsTimeout; }

		/// <summary>
		/// Restores only the base Exception data.
		/// </summary>
		protected LockException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
