// Stand-in for the Lantedor SDK: the configuration report, queried over the entities that the engine holds.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Enums;

namespace Lantedor.Sdk.Queries
{
    public abstract class ReportQuery
    {
        public int PageSize { get; set; }
    }

    public class QueryResult
    {
        public QueryResult(DataTable data)
        {
            Data = data;
        }

        public DataTable Data { get; }
    }

    public class EntityConfigurationQuery : ReportQuery
    {
        private readonly Func<IList<Entity>> m_entities;

        internal EntityConfigurationQuery(Func<IList<Entity>> entities)
        {
            m_entities = entities;
        }

        public List<EntityType> EntityTypes { get; } = new List<EntityType>();

        public QueryResult Query()
        {
            var table = new DataTable();
            table.Columns.Add("Guid", typeof(Guid));
            var found = m_entities().Where(entity => EntityTypes.Contains(entity.EntityType));
            foreach (var entity in PageSize > 0 ? found.Take(PageSize) : found)
            {
                table.Rows.Add(entity.Guid);
            }
            return new QueryResult(table);
        }
    }
}
