using BellaLin.Quavovio3.Infrastructure.Interfaces;

namespace BellaLin.Quavovio.EfSqLiteDataProvider
{
    public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents,
        IEventManagement
    {
    }
}
