// The "Arbor" namespace that some scripts import; the framework's classes live in the global namespace.
namespace Arbor { }
