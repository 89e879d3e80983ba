/*
 * Reads flow-tile data from SQL Server, pulling fields out of JSON in dbo.configurations rows of
 * component 'flows' and pairing each 'template' row with its 'template-metadata' row by template
 * id. LoadAvailableTiles returns every template that has a usable trigger. LoadClientTriggerSet
 * keeps only triggers enabled for one client in swx_client_flow_tile and adds their sort order.
 * Both go through executeTileQuery, which opens its own connection per call and maps each row to
 * an ELOFlowTileInfo; nothing is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public static class ELOFlowClientTriggerRepository
    {
        /// <summary>
        /// TRY_CONVERT turns a malformed GUID or flag into NULL instead of failing the whole query,
        /// and ISNULL then reports missing flags as 0. The inner join drops templates with no
        /// metadata row. Rows whose trigger is NULL or the zero GUID literal are excluded. Sorting
        /// uses the description unless it is empty, so a row with description '' and name 'Invoice'
        /// sorts as 'Invoice'; trigger id breaks ties.
        /// </summary>
        private const string SqlSelectAvailableTiles = @"
WITH FlowTemplates AS
(
    SELECT
        TemplateConfigId = TRY_CONVERT(uniqueidentifier, JSON_VALUE(c.cfgvalue, '$.id')),
        TemplateId = TRY_CONVERT(uniqueidentifier, JSON_VALUE(c.cfgvalue, '$.templateId')),
        TriggerId = TRY_CONVERT(uniqueidentifier, JSON_VALUE(c.cfgvalue, '$.trigger')),
        [State] = JSON_VALUE(c.cfgvalue, '$.state'),
        LastValidState = JSON_VALUE(c.cfgvalue, '$.lastValidState'),
        TemplateVersion = JSON_VALUE(c.cfgvalue, '$.templateVersion'),
        Embeddable = TRY_CONVERT(bit, JSON_VALUE(c.cfgvalue, '$.embeddable')),
        MultiInstanceActive = TRY_CONVERT(bit, JSON_VALUE(c.cfgvalue, '$.multiInstanceActive'))
    FROM dbo.configurations c
    WHERE c.cfgcomponent = 'flows'
      AND c.cfgkey = 'template'
),
FlowMetadata AS
(
    SELECT
        TemplateId = TRY_CONVERT(uniqueidentifier, JSON_VALUE(c.cfgvalue, '$.id')),
        PackageId = JSON_VALUE(c.cfgvalue, '$.packageId'),
        TemplateName = JSON_VALUE(c.cfgvalue, '$.templateName'),
        [Description] = JSON_VALUE(c.cfgvalue, '$.description')
    FROM dbo.configurations c
    WHERE c.cfgcomponent = 'flows'
      AND c.cfgkey = 'template-metadata'
)
SELECT
    ft.TemplateConfigId,
    ft.TemplateId,
    ft.TriggerId,
    fm.PackageId,
    fm.TemplateName,
    fm.[Description],
    ft.[State],
    ft.LastValidState,
    ft.TemplateVersion,
    ISNULL(ft.Embeddable, 0) AS Embeddable,
    ISNULL(ft.MultiInstanceActive, 0) AS MultiInstanceActive
FROM FlowTemplates ft
INNER JOIN FlowMetadata fm
    ON fm.TemplateId = ft.TemplateId
WHERE ft.TriggerId IS NOT NULL
  AND ft.TriggerId <> '00000000-0000-0000-0000-000000000000'
ORDER BY
    COALESCE(NULLIF(fm.[Description], ''), fm.TemplateName),
    ft.TriggerId;";

        private const string SqlSelectClientTiles = @"
WITH FlowTemplates AS
(
    SELECT
        TemplateConfigId = TRY_CONVERT(uniqueidentifier, JSON_VALUE(c.cfgvalue, '$.id')),
        TemplateId = TRY_CONVERT(uniqueidentifier, JSON_VALUE(c.cfgvalue, '$.templateId')),
        TriggerId = TRY_CONVERT(uniqueidentifier, JSON_VALUE(c.cfgvalue, '$.trigger')),
        [State] = JSON_VALUE(c.cfgvalue, '$.state'),
        LastValidState = JSON_VALUE(c.cfgvalue, '$.lastValidState'),
        TemplateVersion = JSON_VALUE(c.cfgvalue, '$.templateVersion'),
        Embeddable = TRY_CONVERT(bit, JSON_VALUE(c.cfgvalue, '$.embeddable')),
        MultiInstanceActive = TRY_CONVERT(bit, JSON_VALUE(c.cfgvalue, '$.multiInstanceActive'))
    FROM dbo.configurations c
    WHERE c.cfgcomponent = 'flows'
      AND c.cfgkey = 'template'
),
FlowMetadata AS
(
    SELECT
        TemplateId = TRY_CONVERT(uniqueidentifier, JSON_VALUE(c.cfgvalue, '$.id')),
        PackageId = JSON_VALUE(c.cfgvalue, '$.packageId'),
        TemplateName = JSON_VALUE(c.cfgvalue, '$.templateName'),
        [Description] = JSON_VALUE(c.cfgvalue, '$.description')
    FROM dbo.configurations c
    WHERE c.cfgcomponent = 'flows'
      AND c.cfgkey = 'template-metadata'
)
SELECT
    ft.TemplateConfigId,
    ft.TemplateId,
    ft.TriggerId,
    fm.PackageId,
    fm.TemplateName,
    fm.[Description],
    ft.[State],
    ft.LastValidState,
    ft.TemplateVersion,
    ISNULL(ft.Embeddable, 0) AS Embeddable,
    ISNULL(ft.MultiInstanceActive, 0) AS MultiInstanceActive,
    map.sort_order
FROM dbo.swx_client_flow_tile map
INNER JOIN FlowTemplates ft
    ON ft.TriggerId = map.trigger_id
INNER JOIN FlowMetadata fm
    ON fm.TemplateId = ft.TemplateId
WHERE map.client_id = @clientId
  AND map.is_enabled = 1
  AND ft.TriggerId IS NOT NULL
  AND ft.TriggerId <> '00000000-0000-0000-0000-000000000000'
ORDER BY
    map.sort_order,
    COALESCE(NULLIF(fm.[Description], ''), fm.TemplateName),
    ft.TriggerId;";

        /// <summary>
        /// No parameter and no assignment data, so every tile comes back with IsAssignedToClient
        /// false and SortOrder 0; the list is empty when no template qualifies.
        /// </summary>
        public static IReadOnlyList<ELOFlowTileInfo> LoadAvailableTiles(string connectionString)
        {
            return executeTileQuery(
                connectionString,
                SqlSelectAvailableTiles,
                null,
                false);
        }

        public static ELOClientFlowTriggerSet LoadClientTriggerSet(string connectionString, Guid clientId)
        {
            // Typed as UniqueIdentifier to match the @clientId placeholder in the client query; a
            // new parameter is built per call.
            var parameter = new SqlParameter("@clientId", SqlDbType.UniqueIdentifier) { Value = clientId };
            // Passing true makes the reader expect the sort_order column that only this query
            // selects.
            var tiles = executeTileQuery(
                connectionString,
                SqlSelectClientTiles,
                parameter,
                true);

            return new ELOClientFlowTriggerSet
            {
                ClientId = clientId,
                Tiles = tiles.ToList()
            };
        }

        /// <summary>
        /// includeAssignmentData must agree with the SQL: true requires a sort_order column,
        /// otherwise GetOrdinal throws IndexOutOfRangeException before any row is read.
        /// </summary>
        private static IReadOnlyList<ELOFlowTileInfo> executeTileQuery(
            string connectionString,
            string sql,
            SqlParameter parameter,
            bool includeAssignmentData)
        {
            var tiles = new List<ELOFlowTileInfo>();
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                if (parameter != null)
                {
                    command.Parameters.Add(parameter);
                }

                // The connection is opened only after the command and optional parameter are set
                // up, and both are disposed by the using blocks before the list is returned.
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    // Column positions are resolved once by name before the loop; "Description"
                    // and "State" match the bracketed aliases in both queries.
                    var templateConfigId = reader.GetOrdinal("TemplateConfigId");
                    var templateId = reader.GetOrdinal("TemplateId");
                    var triggerId = reader.GetOrdinal("TriggerId");
                    var packageId = reader.GetOrdinal("PackageId");
                    var templateName = reader.GetOrdinal("TemplateName");
                    var description = reader.GetOrdinal("Description");
                    var state = reader.GetOrdinal("State");
                    var lastValidState = reader.GetOrdinal("LastValidState");
                    var templateVersion = reader.GetOrdinal("TemplateVersion");
                    var embeddable = reader.GetOrdinal("Embeddable");
                    var multiInstanceActive = reader.GetOrdinal("MultiInstanceActive");
                    // -1 marks "no sort column" and is checked again when each tile is built.
                    var sortOrder = includeAssignmentData ? reader.GetOrdinal("sort_order") : -1;

                    while (reader.Read())
                    {
                        // DBNull flags become false, and SortOrder falls back to 0 both when there
                        // is no sort column (ordinal -1) and when sort_order is NULL.
                        // IsAssignedToClient simply reflects which query ran.
                        tiles.Add(new ELOFlowTileInfo
                        {
                            TemplateConfigId = reader.GetGuid(templateConfigId),
                            TemplateId = reader.GetGuid(templateId),
                            TriggerId = reader.GetGuid(triggerId),
                            PackageId = getNullableString(reader, packageId),
                            TemplateName = getNullableString(reader, templateName),
                            Description = getNullableString(reader, description),
                            State = getNullableString(reader, state),
                            LastValidState = getNullableString(reader, lastValidState),
                            TemplateVersion = getNullableString(reader, templateVersion),
                            Embeddable = !reader.IsDBNull(embeddable) && reader.GetBoolean(embeddable),
                            MultiInstanceActive = !reader.IsDBNull(multiInstanceActive) && reader.GetBoolean(multiInstanceActive),
                            IsAssignedToClient = includeAssignmentData,
                            SortOrder = sortOrder >= 0 && !reader.IsDBNull(sortOrder) ? reader.GetInt32(sortOrder) : 0
                        });
                    }
                }
            }

            return tiles;
        }

        private static string getNullableString(SqlDataReader reader, int ordinal)
        {
            // JSON_VALUE returns NULL for absent paths, so missing JSON properties arrive here as
            // DBNull and become null strings rather than throwing.
            return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
        }
    }
}
