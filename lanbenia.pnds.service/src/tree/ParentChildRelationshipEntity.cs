/*
 * Represents one parent-child link inside a structure as a row of the Relations table, and builds
 * the SQL text used to read, insert and delete such rows. A link has no ID of its own, so rows are
 * selected and deleted only by StructureID. The query-by-ID, update and single-delete members
 * throw NotImplementedException.
 */
using lanbenia.pnds.service.tree.interfaces;
using System;
using lanbenia.pnds.service.Properties;

namespace lanbenia.pnds.service.tree
{
    public class ParentChildRelationshipEntity : IPnDEntity
    {
        public Guid StructureID { get; set; }
        public Guid ParentID { get; set; }
        public Guid ChildID { get; set; }

        /// <summary>
        /// The two checks are independent. If a link's parent and child hold the same ID, both are
        /// replaced.
        /// </summary>
        public void ReplaceID(Guid oldID, Guid newID)
        {
            if (oldID == ParentID)
            {
                ParentID = newID;
            }

            if (oldID == ChildID)
            {
                ChildID = newID;
            }
        }

        #region DatabaseManager handling

        public string GetByIdQuery(string id)
        {
            throw new NotImplementedException(Resources.ParentChildRelationshipEntity_GetByIdQuery_Parent_Child_relationship_objects_do_not_have_an_ID);
        }

        public string GetAllQuery()
        {
            return "SELECT StructureID, ParentID, ChildID FROM Relations";
        }

        public string GetByOwnerIdQuery(string ownerID)
        {
            // Doubling single quotes keeps the owner ID inside the SQL string literal. A null
            // ownerID concatenates as nothing, so the clause compares against an empty literal.
            return "SELECT StructureID, ParentID, ChildID FROM Relations WHERE StructureID='" + ownerID?.Replace("'", "''") + "'";
        }

        public string InsertQuery()
        {
            // The three GUIDs are interpolated without escaping. Their default text form holds
            // only hex digits and hyphens.
            return $"INSERT INTO Relations" +
                   $"(StructureID, ParentID, ChildID) " +
                   $"VALUES('{this.StructureID}', '{this.ParentID}', '{this.ChildID}')";
        }

        public string UpdateQuery()
        {
            throw new NotImplementedException(Resources.ParentChildRelationshipEntity_UpdateQuery_Parent_Child_relationship_objects_cannot_be_update_due_they_have_no_an_ID);
        }

        public string DeleteQuery(string id)
        {
            throw new NotImplementedException(Resources.ParentChildRelationshipEntity_DeleteQuery_Parent_Child_relationship_objects_cannot_be_deleted_directly_due_they_have_no_an_ID);
        }

        public string DeleteByOwnerIdQuery(string ownerID)
        {
            // Removes every link of one structure at once. No other member here produces a delete
            // statement that runs.
            return "DELETE FROM Relations WHERE StructureID='" + ownerID?.Replace("'", "''") + "'";
        }
        #endregion
    }
}
