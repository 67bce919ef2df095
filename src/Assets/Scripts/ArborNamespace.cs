namespace Arbor { }
namespace Arbor.Utilitys { }
namespace Cutscene { }
