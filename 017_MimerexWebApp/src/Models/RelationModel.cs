/*
 * Builds, loads, soft-deletes and rewrites ticket relations through Dapper on connections from
 * ConnectionScope. A relation type is shown as one item for its begin name (side 1) and, when
 * directional, a second item for its end name (side 2). The name in RelationBeginName picks one of
 * these items, and its side decides which of BeginTicketId and EndTicketId is stored as the begin
 * ticket. Update runs Remove and then Create inside a transaction it opens on its own scope.
 * Remove clears RelationId, so the following Create inserts a new row instead of loading the old
 * one.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Represents a ticket relation.
    /// </summary>
    public class RelationModel
    {
        /// <summary>
        /// Matched by Name against the items from All, so it picks both the relation type entry and
        /// the side that orients the two tickets.
        /// </summary>
        [Display(ResourceType = typeof(Resources.Localization), Name = nameof(Resources.Localization.RelationType))]
        public string RelationBeginName { get; set; }
        public int RelationTypeId { get; set; }
        public int? RelationId { get; set; }
        /// <summary>
        /// When either text parses as an integer, the BeginTicketId and EndTicketId getters take it
        /// in place of the stored id.
        /// </summary>
        public string InvalidInputTextTicketBegin { get; set; }
        public string InvalidInputTextTicketEnd { get; set; }

        /// <summary>
        /// All lists the side 1 items first, so FirstOrDefault on Id 1 returns the begin name of
        /// type 1.
        /// </summary>
        public RelationModel()
        {
            RelationTypeId = 1;
            RelationBeginName = All.Where(i => i.Id == 1).FirstOrDefault().Name;
        }

        /// <summary>
        /// Orients the stored relation so that endTicketId becomes EndTicketId. If endTicketId is
        /// neither end, it throws. For a relation stored with begin 10 and end 20 and endTicketId
        /// 10, BeginTicketId becomes 20 and EndTicketId becomes 10.
        /// </summary>
        public RelationModel(int id, int endTicketId)
        {
            RelationId = id;
            using (var ci = ConnectionScope.Get())
            {
                TicketRelation rel = ci.Connection.Get<TicketRelation>(id, ci.Transaction);
                IEnumerable<TicketRelationTypeItem> all = All;
                RelationTypeId = rel.TicketRelationTypeId;
                BeginTicketId = rel.BeginHdTicketId;
                EndTicketId = rel.EndHdTicketId;
                if (BeginTicketId != endTicketId && EndTicketId!= endTicketId)
                    throw new InvalidOperationException();

                if (EndTicketId != endTicketId) 
                {
                    BeginTicketId = EndTicketId; 
                    EndTicketId = endTicketId;
                    // For a directional type this takes the side 2 item, which is the end name. A
                    // non-directional type has only its side 1 item, so that one is used.
                    RelationBeginName = all.Where(r => r.Id == rel.TicketRelationTypeId &&
                                       (r.Directional == false || (r.Directional && r.Side == 2))).FirstOrDefault().Name;
                }
                else
                {
                    RelationBeginName = all.Where(r => r.Id == rel.TicketRelationTypeId && r.Side == 1).FirstOrDefault().Name;
                }

            }
        }

        /// <summary>
        /// Keeps the stored order of the tickets and always takes the side 1 begin name.
        /// </summary>
        public RelationModel(int id)
        {
            RelationId = id;
            using (var ci = ConnectionScope.Get())
            {
                TicketRelation rel = ci.Connection.Get<TicketRelation>(id, ci.Transaction);
                IEnumerable<TicketRelationTypeItem> all = All;
                RelationTypeId = rel.TicketRelationTypeId;
                BeginTicketId = rel.BeginHdTicketId;
                EndTicketId = rel.EndHdTicketId;
                RelationBeginName = all.Where(r => r.Id == rel.TicketRelationTypeId 
                                            && r.Side == 1).FirstOrDefault().Name;

            }
        }

        /// <summary>
        /// Marks the row as removed with the current person and UTC time instead of deleting it. A
        /// second call then throws because RelationId is null.
        /// </summary>
        public void Remove()
        {
            if (RelationId == null)
                throw new InvalidOperationException();

            using (var ci = ConnectionScope.Get())
            {
                    ci.Connection.Execute("UPDATE TicketRelation SET RemovedByPersonId=@personId, Removed=GETUTCDATE() WHERE id=@relationId",
                        new { relationId = RelationId.Value, personId = PersonPrincipal.CurrentPersonId }, ci.Transaction);
            }
            RelationId = null;
        }

        public void Update ()
        {
            if (RelationId == null)
                throw new InvalidOperationException();

            using (var ci = ConnectionScope.Get())
            {
                try
                {
                    ci.BeginTransaction();
                    // A null result means RelationBeginName matches no type item, and the
                    // transaction is rolled back with nothing changed.
                    TicketRelation rel = GetRelation();
                    if (rel == null)
                    {
                        ci.RollbackTransaction();
                        return;                        
                    }

                    // Because Remove sets RelationId to null, GetRelation inside Create builds a
                    // new TicketRelation, so the edit is stored as a removed row plus a fresh one.
                    Remove();
                    Create(BeginTicketId.Value, EndTicketId.Value, true);

                    ci.CommitTransaction();
                }
                catch (Exception)
                {
                    ci.RollbackTransaction();
                    throw;
                }


            }

        }

        /// <summary>
        /// Returns null when no type item has RelationBeginName as its Name. Otherwise it loads the
        /// stored row, or makes a new one when RelationId is null, and sets its type and ticket
        /// ends without saving.
        /// </summary>
        private TicketRelation GetRelation()
        {
            TicketRelation rel = null;

            TicketRelationTypeItem type = All.Where(i => i.Name == RelationBeginName).FirstOrDefault();

            if (type == null)
                return null;

            using (var ci = ConnectionScope.Get())
            {
                if (RelationId == null)
                {
                    rel = new TicketRelation();
                }
                else
                {
                    rel = ci.Connection.Get<TicketRelation>(RelationId.Value, ci.Transaction);
                }
            
                rel.TicketRelationTypeId = RelationTypeId;
                //switch sides if needed
                if (type.Side == 1)
                {
                    rel.BeginHdTicketId = BeginTicketId.Value;
                    rel.EndHdTicketId = EndTicketId.Value;
                }
                else
                {
                    // A side 2 name reads the relation from the end ticket, so the ids are
                    // swapped. With BeginTicketId 5 and EndTicketId 8, the stored begin is 8 and
                    // the stored end is 5.
                    rel.EndHdTicketId = BeginTicketId.Value;
                    rel.BeginHdTicketId = EndTicketId.Value;
                }
            }
            
            return rel;
        }

        /// <summary>
        /// Returns false when no type matches. Otherwise it returns the repository's
        /// SatisfyDuplicityConstraint verdict for the built, unsaved relation.
        /// </summary>
        public bool CheckRelation()
        {
            TicketRelation rel = GetRelation();
            if (rel == null)
                return false;

            return Mimerex.API.Utils.ActionInvoker<Mimerex.API.SD.Repository.Interfaces.ITicketRelationRepository>.InvokeAction(repository => repository.SatisfyDuplicityConstraint(rel));
        }

        /// <summary>
        /// Rebuilt on every read from the current person's locale. With two types of which one is
        /// directional, it yields three items: two for side 1 and one for side 2.
        /// </summary>
        public IEnumerable<TicketRelationTypeItem> All
        {
            get
            {
                List<TicketRelationTypeItem> all = new List<TicketRelationTypeItem>();

                IEnumerable<TicketRelationType> types = TicketRelationType.GetAllLocalized(PersonPrincipal.CurrentPerson.LocaleId());

                all = types.Select(rt => new TicketRelationTypeItem
                {
                    Id = rt.id,
                    Name = rt.BeginName,
                    LocalizedName = rt.LocalizedBeginName,
                    OtherSide = rt.EndName,
                    Directional = rt.Directional,
                    Side = 1
                }).ToList();
                // Directional types get a second item whose names are swapped, so the relation can
                // be picked from the end ticket's point of view.
                all.AddRange(types.Where(rt => rt.Directional == true)
                .Select(rt => new TicketRelationTypeItem
                {
                    Id = rt.id,
                    Name = rt.EndName,
                    LocalizedName = rt.LocalizedEndName,
                    OtherSide = rt.BeginName,
                    Directional = rt.Directional,
                    Side = 2
                })
                .ToList());
                return all;
            }
        }

        private int? _beginTicketId;
        [Display(ResourceType = typeof(Resources.Localization), Name = nameof(Resources.Localization.Request))]
        public int? BeginTicketId
        {
            // A numeric InvalidInputTextTicketBegin overwrites the backing field, so "42" makes
            // this return 42 even after a setter call with another value.
            get 
            { 
                if (int.TryParse(InvalidInputTextTicketBegin, out int v))
                {
                    _beginTicketId = v;
                }
                return _beginTicketId; 
            }
            set { _beginTicketId = value; }
        }

        private int? _endTicketId;
        [Display(ResourceType = typeof(Resources.Localization), Name = nameof(Resources.Localization.Request))]
        public int? EndTicketId
        {
            get 
            {
                if (int.TryParse(InvalidInputTextTicketEnd, out int v))
                {
                    _endTicketId = v;
                }

                return _endTicketId; 
            }
            set { _endTicketId = value; }
        }

        public string EndTicketName { get; set;}


        /// <summary>
        /// Sets both ids and inserts a new relation. The CheckRelation result is not used here.
        /// </summary>
        public void Create(int beginTicketId, int endTicketId, bool checkRelation = true)
        {
            BeginTicketId = beginTicketId;
            EndTicketId = endTicketId;
            Create();

            if (checkRelation)
                CheckRelation();

        }

        /// <summary>
        /// Creates a relation between two tickets.
        /// </summary>
        public void Create()
        {
            // Clearing the removal fields makes the inserted row active, even when GetRelation
            // loaded a removed row.
            TicketRelation relation = GetRelation();
            relation.Removed = null;
            relation.RemovedByPersonId = null;

            using (var ci = ConnectionScope.Get())
            {
                ci.Connection.Insert(relation, ci.Transaction);
                // The creator and creation time are written in a separate UPDATE keyed by
                // relation.id after the insert.
                ci.Connection.Execute("UPDATE TicketRelation SET CreatedByPersonId=@personId, Created=@utcNow WHERE id=@relationId",
                new { relationId = relation.id, personId = PersonPrincipal.CurrentPersonId, utcNow = DateTime.UtcNow },
                ci.Transaction);
            }
            RelationId = relation.id;
        }

        /// <summary>
        /// Returns a relation model with the relation type and name resolved from a composite id.
        /// </summary>
        /// <param name="relCompositeId"></param>
        /// <returns></returns>
        public static RelationModel GetByCompositeId (int relCompositeId)
        {
            // Starts from the defaults of type 1 and then replaces the type id and name with those
            // decoded from the composite id.
            var m = new RelationModel();
            int side = GetSideFromCompositeId(relCompositeId);
            int typeId = GetTypeIdFromCompositeId(relCompositeId);

            Database.TicketRelationType type;
            using (var scope = ConnectionScope.Get())
                type = scope.Connection.Get<Database.TicketRelationType>(typeId, scope.Transaction);
            m.RelationTypeId = type.id;
            m.RelationBeginName = side== 2 ? type.BeginName : type.EndName;
            return m;
        }

        /// <summary>
        /// One selectable side of a relation type. Side 1 carries the begin name and side 2 the end
        /// name.
        /// </summary>
        public class TicketRelationTypeItem
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string LocalizedName { get; set; }
            public int Side { get; set; }
            public string OtherSide { get; set; }
            public bool Directional { get; set; }
            /// <summary>
            /// (typeId << 16) | side;
            /// </summary>
            public int CompositeId
            {
                // Id 3 with Side 2 gives (3 << 16) | 2 = 196610.
                get { return (Id << 16) | Side; }
            }
        }

        public static int GetTypeIdFromCompositeId(int relCompositeId)
        {
            // Shifts off the low 16 bits, so 196610 gives type id 3.
            return relCompositeId >> 16;
        }

        public static int GetSideFromCompositeId(int relCompositeId)
        {
            // Keeps the lowest two bits, so 196610 gives side 2.
            return relCompositeId & 3;
        }

    }
}
