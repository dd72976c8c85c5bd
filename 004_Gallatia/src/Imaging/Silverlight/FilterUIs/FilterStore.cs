using System.Collections.Generic;

namespace Gallatia.Imaging.Silverlight.FilterUIs
{
	// One instance per filter type, so that a filter keeps its settings between uses; the caches it
	// made for the picture it worked on last are dropped each time it is handed out.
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

			Gallatia.Imaging.Filters.BaseFilter baseFilter = filter as Gallatia.Imaging.Filters.BaseFilter;
			if (baseFilter != null)
				baseFilter.ClearCache();

			return (T)filter;
		}
	}
}
