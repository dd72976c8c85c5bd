using System.Collections.Generic;

namespace Gallatia.Imaging.Silverlight.FilterUIs
{
	// One instance per filter type, so that a filter keeps its settings between uses.
	public static class FilterStore
	{
		private static Dictionary<System.Type, IFilter> _filters = new Dictionary<System.Type, IFilter>();

		public static T Get<T>() where T : IFilter, new()
		{
			IFilter filter;

			if (!_filters.TryGetValue(typeof(T), out filter))
			{
				filter = new T();
				_filters[typeof(T)] = filter;
			}

			return (T)filter;
		}
	}
}
