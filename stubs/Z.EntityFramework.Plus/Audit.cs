// Stand-in for Z.EntityFramework.Plus (the audit part), which is not served here: only the members the framework calls
// (src/EFEx/UnitOfWork.cs). The entries are taken from EF Core's ChangeTracker just before SaveChanges.
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Z.EntityFramework.Plus
{
    /// <summary>
    /// Only three states are defined here; the library's enum also has soft add, soft delete and
    /// relationship states.
    /// </summary>
    public enum AuditEntryState
    {
        EntityAdded,
        EntityModified,
        EntityDeleted
    }

    public class AuditConfiguration
    {
        public bool IgnoreEntityAdded { get; set; }
        public bool IgnoreEntitySoftAdded { get; set; }
        public bool IgnoreEntitySoftDeleted { get; set; }
        /// <summary>
        /// Added join entities of many-to-many relationships (shared-type entities in EF Core).
        /// </summary>
        public bool IgnoreRelationshipAdded { get; set; }
    }

    public class AuditEntryProperty
    {
        public string PropertyName { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
        public string OldValueFormatted { get; set; }
        public string NewValueFormatted { get; set; }
    }

    public class AuditEntry
    {
        public object Entity { get; set; }
        public string EntityTypeName { get; set; }
        public AuditEntryState State { get; set; }
        public string StateName { get; set; }
        public List<AuditEntryProperty> Properties { get; set; }
    }

    public class Audit
    {
        public Audit()
        {
            Configuration = new AuditConfiguration();
            Entries = new List<AuditEntry>();
        }

        public string CreatedBy { get; set; }
        public AuditConfiguration Configuration { get; set; }
        public List<AuditEntry> Entries { get; set; }

        /// <summary>
        /// Added: every property with its new value; Modified: the changed properties and the keys;
        /// Deleted: every property with its old value. Soft add/delete have no counterpart in EF Core.
        /// </summary>
        internal void PreSaveChanges(DbContext context)
        {
            context.ChangeTracker.DetectChanges();
            foreach (var entry in context.ChangeTracker.Entries().ToList())
            {
                AuditEntryState state;
                if (entry.State == EntityState.Added)
                {
                    if (Configuration.IgnoreEntityAdded || (Configuration.IgnoreRelationshipAdded && entry.Metadata.HasSharedClrType))
                    {
                        continue;
                    }
                    state = AuditEntryState.EntityAdded;
                }
                else if (entry.State == EntityState.Modified)
                {
                    state = AuditEntryState.EntityModified;
                }
                else if (entry.State == EntityState.Deleted)
                {
                    state = AuditEntryState.EntityDeleted;
                }
                else
                {
                    continue;
                }
                var properties = entry.Properties
                    .Where(p => state != AuditEntryState.EntityModified || p.IsModified || p.Metadata.IsPrimaryKey())
                    .Select(p => CreateProperty(p, state)).ToList();
                Entries.Add(new AuditEntry
                {
                    Entity = entry.Entity,
                    EntityTypeName = entry.Metadata.ClrType.Name,
                    State = state,
                    StateName = state.ToString(),
                    Properties = properties
                });
            }
        }

        private static AuditEntryProperty CreateProperty(PropertyEntry property, AuditEntryState state)
        {
            var oldValue = state == AuditEntryState.EntityAdded ? null : property.OriginalValue;
            var newValue = state == AuditEntryState.EntityDeleted ? null : property.CurrentValue;
            return new AuditEntryProperty
            {
                PropertyName = property.Metadata.Name,
                OldValue = oldValue,
                NewValue = newValue,
                OldValueFormatted = oldValue?.ToString(),
                NewValueFormatted = newValue?.ToString()
            };
        }
    }

    public static class AuditExtensions
    {
        /// <summary>
        /// Records the pending changes into audit.Entries, then saves.
        /// </summary>
        public static int SaveChanges(this DbContext context, Audit audit)
        {
            audit.PreSaveChanges(context);
            // Nothing runs after the save here, so values the database generates on insert, such
            // as identity keys, stay in Added entries as they were before saving;
            // Z.EntityFramework.Plus updates them after SaveChanges.
            return context.SaveChanges();
        }
    }
}
