// Namespaces that some scripts import (Arbor, Arbor.Utilitys, Cutscene); the framework's classes live in the global namespace.
namespace Arbor { }
namespace Arbor.Utilitys { }
namespace Cutscene { }
