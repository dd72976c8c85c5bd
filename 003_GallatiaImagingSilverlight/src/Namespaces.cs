// Namespaces that files import but that hold no types of their own.
namespace Gallatia.Imaging.Attributes { }
namespace Gallatia.Imaging.Filters.Effects.Casual { }
namespace Gallatia.Imaging.Gradients { }
namespace Gallatia.Imaging.UndoTasks { }
