/*
 * Caches one dialog instance per type, so repeated requests return the same object. Get creates
 * the instance with Activator on first use, and Store replaces the cached entry under the
 * instance's runtime type.
 */
using System.Collections.Generic;
using Gallatia.Imaging.Silverlight;

namespace Gallatia.Imaging.Silverlight.FilterUIs
{
	public static class DialogStore
	{
		private static Dictionary<System.Type, IGenericUserInterface> _uis = new Dictionary<System.Type, IGenericUserInterface>();

		public static IGenericUserInterface Get(System.Type uiType)
		{
			IGenericUserInterface ui;

			if (_uis.TryGetValue(uiType, out ui))
			{
				return ui;
			}

			// This needs a public parameterless constructor, and the cast throws if the type does
			// not implement IGenericUserInterface.
			ui = (IGenericUserInterface)System.Activator.CreateInstance(uiType);

			_uis[uiType] = ui;

			return ui;
		}

		public static T Get<T>()
		{
			return (T)Get(typeof(T));

		}

		public static void Store(IGenericUserInterface ui)
		{
			_uis[ui.GetType()] = ui;
		}
	}
}
