/*
 * Keeps application settings in a table keyed by identifier and saves it to a SOAP-serialized
 * file. Each entry is either a Hashtable of values loaded from disk or a live Configurator
 * registered through Sync. Apply writes one value and records its key. Unless a BeginUpdate batch
 * is open, it then saves and raises SettingsChanged with all the keys gathered so far. UpdateStore
 * turns each Configurator into a Hashtable before writing. After DeleteConfiguration, nothing is
 * saved again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;


namespace DravoNia.Utility
{
	public class ConfigurationManager
	{
		public event EventHandler<SettingsEventArgs> SettingsChanged;

		/// <summary>
		/// Each identifier maps to either a Hashtable of stored values or the Configurator that now
		/// owns them; Sync replaces the former with the latter.
		/// </summary>
		private Hashtable cfgs;
		private string cfgFile;
		/// <summary>
		/// Nesting depth of BeginUpdate calls; saving and notification wait until it drops back to
		/// zero.
		/// </summary>
		private int suspend = 0;
		/// <summary>
		/// Set by DeleteConfiguration; once true, UpdateStore returns without building or writing
		/// anything for this instance.
		/// </summary>
		private bool resetFlag = false;
		public bool LoadedExisting = false;
		private bool suppressSaving = false;

		public bool SuppressSaving
		{
			get { return suppressSaving; }
			set { suppressSaving = value; }
		}

		public static ConfigurationManager Instance
		{
			get { return instance; }
		}
		private static LogMessenger Msg = new LogMessenger("ConfigurationManager");
		private static ConfigurationManager instance = null;
		private List<ConfigKey> changes = new List<ConfigKey>();

		public bool ShowSplash = true;

		public ConfigurationManager(string path)
		{
			// The most recently constructed manager becomes Instance, which Configurator
			// constructors use to register themselves, so it must exist before they are created.
			instance = this;
			cfgFile = path;
			try
			{
				if (File.Exists(path))
				{
					cfgs = (Hashtable)FileUtil.Deserialize(cfgFile, SerializationMethod.SOAP);
					LoadedExisting = true;

					// The splash flag is read from the raw loaded table, so it is available
					// without any Configurator registered for "General".
					if (cfgs.Contains("General"))
					{
							Hashtable h = (Hashtable)cfgs["General"];
							if (h.Contains("SplashScreenEnabled"))
								ShowSplash = (bool)h["SplashScreenEnabled"];
					}


				}
				else
				{
					Msg.Debug("No settings file found");
					Msg.Info("Using default settings.");
					cfgs = new Hashtable();
				}
			}
			catch (Exception ex)
			{
				Msg.Debug(ex);
				Msg.Debug("Unable to read the settings file.");
				Msg.Info("Using default settings.");
				cfgs = new Hashtable();
			}
		}

		public void Sync(Configurator config)
		{
			Hashtable settings = cfgs[config.Identifier] as Hashtable;
			if (settings != null)
			{
				try { config.ApplyConfig(settings); }
				catch (Exception ex)
				{
					Msg.Debug(ex);
					Msg.Debug("Unable to apply stored settings for {0}", config.Identifier);
					Msg.Info("Using default settings.");
				}
			}
			else
			{
				// With no stored table, a Configurator already registered under this identifier is
				// kept and the new one is not recorded.
				Configurator existing = cfgs[config.Identifier] as Configurator;
				if (existing != null)
					return;
			}
			// Reached after applying stored values, even if that threw, or when nothing was
			// registered; the live object then replaces the raw table.
			cfgs[config.Identifier] = config;
		}

		public object Lookup(ConfigKey key)
		{
			// A registered Configurator takes precedence over a raw table; an unknown identifier
			// or specifier yields null.
			Configurator store = cfgs[key.Identifier] as Configurator;
			if (store != null)
			{
				object val = store[key.Specifier];
				if (val == null)
					Array.IndexOf(store.Keys, key.Specifier);

				return val;
			}
			else
			{
				Hashtable settings = cfgs[key.Identifier] as Hashtable;
				if (settings != null)
					return settings[key.Specifier];
			}
			return null;
		}

		public void Apply(ConfigKey key, object val)
		{
			try
			{
				Configurator store = cfgs[key.Identifier] as Configurator;
				if (store != null)
					store[key.Specifier] = val;
				else
				{
					Hashtable settings = cfgs[key.Identifier] as Hashtable;
					if (settings == null)
					{
						settings = new Hashtable();
						cfgs[key.Identifier] = settings;
					}
					settings[key.Specifier] = val;
				}

				// Keys accumulate while suspended, so EndUpdate reports every change in one event;
				// repeated keys are kept as separate entries.
				changes.Add(key);
				if (suspend == 0)
				{
					UpdateStore();
					DoSettingsChanged();
				}
			}
			catch (Exception ex)
			{
				Msg.Debug(ex);
				Msg.Note("Unable to apply {0} setting.", key.Identifier);
			}
		}

		public void BeginUpdate()
		{
			++suspend;
		}

		public void EndUpdate()
		{
			// An EndUpdate without a matching BeginUpdate is ignored rather than driving the
			// counter negative.
			if (suspend == 0)
				return;
			if (--suspend == 0)
			{
				UpdateStore();
				DoSettingsChanged();
			}
		}

		public void UpdateStore()
		{
			if (resetFlag)
				return;
			// A separate snapshot is built so that Configurators are flattened via CollectConfig,
			// while cfgs keeps the live objects.
			Hashtable store = new Hashtable(cfgs.Count);
			foreach (string s in cfgs.Keys)
			{
				object cfg = cfgs[s];
				if (cfg is Configurator)
					cfg = ((Configurator)cfg).CollectConfig();
				store[s] = cfg;
			}
			// With SuppressSaving set, the snapshot is still built but not written.
			if (!suppressSaving)
				FileUtil.Serialize(store, cfgFile, SerializationMethod.SOAP, CompressionType.None, ErrorPolicy.Notify);
			// Clears any open BeginUpdate nesting, so later Apply calls in the same batch save
			// immediately.
			suspend = 0;
		}

		public void DeleteConfiguration()
		{
			if (cfgFile != null)
			{
				// Delete failures are swallowed; resetFlag is set either way.
				try { File.Delete(cfgFile); }
				catch { }
			}
			resetFlag = true;
		}

		void DoSettingsChanged()
		{
			// An empty change list raises no event, e.g. EndUpdate with no Apply since the last
			// save.
			if (changes.Count > 0)
			{
				ConfigKey[] a = changes.ToArray();
				changes.Clear();
				OnSettingsChanged(new SettingsEventArgs(a));
			}
		}

		protected virtual void OnSettingsChanged(SettingsEventArgs e)
		{
			if (SettingsChanged != null)
				SettingsChanged(this, e);
		}

	}

	public struct ConfigKey
	{
		public string Identifier;
		public string Specifier;

		public ConfigKey(string fullKey)
		{
			// "General: SplashScreenEnabled" yields Identifier "General" and Specifier
			// "SplashScreenEnabled" after trimming; zero or several colons throw.
			string[] parts = fullKey.Split(new[] { ':' });
			if (parts.Length != 2)
				throw new ApplicationException("bad config key: " + fullKey);
			Identifier = parts[0].Trim();
			Specifier = parts[1].Trim();
		}

		public ConfigKey(string id, string spec)
		{
			Identifier = id;
			Specifier = spec;
		}

		public override string ToString()
		{
			return Identifier + ": " + Specifier;
		}
	}

	public class SettingsEventArgs : EventArgs
	{
		ConfigKey[] settings;

		public ConfigKey[] Settings
		{
			get { return settings; }
		}

		public SettingsEventArgs()
		{
			settings = new ConfigKey[0];
		}

		public SettingsEventArgs(ConfigKey[] settings)
		{
			this.settings = settings;
		}
	}
}
