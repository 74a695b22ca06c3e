/*
 * Base for settings objects that expose named values through Keys and an indexer. Constructing one
 * registers it with ConfigurationManager.Instance, which feeds it stored values through
 * ApplyConfig and later saves them through CollectConfig.
 */
using System.Collections;
using System.Windows.Forms;


namespace DravoNia.Utility
{
	public abstract class Configurator
	{
		protected string id;

		public string Identifier
		{
			get { return id; }
		}

		public abstract string[] Keys { get; }
		public abstract object this[string key] { get; set; }

		public Configurator(string id)
		{
			this.id = id;
			// it's safe for the configuration manager to be null, in the event
			// that the plugin is being instantiated outside the svAutomation environment
			if (ConfigurationManager.Instance != null)
				ConfigurationManager.Instance.Sync(this);
		}

		public virtual Hashtable CollectConfig()
		{
			Hashtable cfg = new Hashtable();
			foreach (string key in Keys)
			{
				object val = this[key];
				// Null values are left out, so they are absent from the saved file and skipped
				// when reloaded.
				if (val != null)
					cfg[key] = val;
			}
			return cfg;
		}

		public virtual void ApplyConfig(Hashtable settings)
		{
			foreach (string key in Keys)
			{
				object val = settings[key];
				if (val != null)
				{
					try
					{
						// A stored string is converted to the type of the current value; if
						// parsing throws, the raw string is assigned instead.
						if (val is string)
						{
							object cur = this[key];
							if (cur != null && cur.GetType() != typeof(string))
								val = TypeUtil.Parse(cur.GetType(), (string)val);
						}
					}
					catch { }
					this[key] = val;
				}
			}
		}

		public virtual void UpdateConfig()
		{
			ConfigurationManager.Instance.UpdateStore();
		}
	}
}
