/*
 * Maps database tables to Entity Framework Core entity sets for querying and saving, and maps a
 * read-only view onto the vPresence row type. OnModelCreating sets the primary key for each table
 * entity, and marks vPresence as keyless so it can only be queried. Callers either construct the
 * context with options or use the parameterless constructor.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;

using SE_connectservice.Controllers;
using VaFunc;

namespace SE_connectservice.Models
{
    public class alviniaContext : DbContext
    {
        /// <summary>
        /// Passes no options to the base class. Because this class does not override OnConfiguring,
        /// a context built this way has no database provider set.
        /// </summary>
        public alviniaContext()
        {
        }

        /// <summary>
        /// Takes options typed for this context, which is the form EF Core's dependency-injection
        /// registration supplies.
        /// </summary>
        public alviniaContext(DbContextOptions<alviniaContext> options)
            : base(options)
        {
        }

        /// <summary>
        /// The sets are virtual, so a subclass can override them with its own sets.
        /// </summary>
        public virtual DbSet<AghasDoor> AghasDoor { get; set; }
        public virtual DbSet<AnwesenheitGruppe> AnwesenheitGruppe { get; set; }
        public virtual DbSet<Door> Door { get; set; }
        public virtual DbSet<GruppeDoor> GruppeDoor { get; set; }
        public virtual DbSet<Jobs> Jobs { get; set; }
        public virtual DbSet<Person> Person { get; set; }
        public virtual DbSet<PersonDoor> PersonDoor { get; set; }
        public virtual DbSet<PersonGruppe> PersonGruppe { get; set; }
        public virtual DbSet<PersonAuthCode> PersonAuthCode { get; set; }
        public virtual DbSet<Zutrittsmeldung> Zutrittsmeldung { get; set; }
        public virtual DbSet<Freifelder> Freifelder { get; set; }
        public virtual DbSet<Punktekonto> Punktekonto { get; set; }

        /// <summary>
        /// A keyless DbSet maps the read-only view: rows are never change-tracked or saved, and it
        /// has no key, so queries against it cannot use Find.
        /// </summary>
        public DbSet<vPresence> vPresence { get; set; } //Query

        /// <summary>
        /// Each entity gets Id as its primary key, or Cid (cId) where it has no Id. Freifelder is not
        /// configured here, so its key comes from the default Id convention.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AghasDoor>(entity =>
            {
                entity.HasKey(e => e.Cid);
            });

            modelBuilder.Entity<AnwesenheitGruppe>(entity =>
            {
                entity.HasKey(e => e.Id);
            });

            modelBuilder.Entity<Door>(entity =>
            {
                entity.HasKey(e => e.Id);
            });

            modelBuilder.Entity<Jobs>(entity =>
            {
                entity.HasKey(e => e.Id);
            });

            modelBuilder.Entity<Punktekonto>(entity =>
            {
                entity.HasKey(e => e.Id);
            });

            modelBuilder.Entity<GruppeDoor>(entity =>
            {
                entity.HasKey(e => e.Id);
            });

            modelBuilder.Entity<Person>(entity =>
            {
                entity.HasKey(e => e.Id);
            });

            modelBuilder.Entity<PersonDoor>(entity =>
            {
                entity.HasKey(e => e.Cid);
            });

            modelBuilder.Entity<PersonGruppe>(entity =>
            {
                entity.HasKey(e => e.Cid);
            });

            modelBuilder.Entity<PersonAuthCode>(entity =>
            {
                entity.HasKey(e => e.cId);
            });

            modelBuilder.Entity<Zutrittsmeldung>(entity =>
            {
                entity.HasKey(e => e.Id);
            });

            modelBuilder.Entity<vPresence>(entity =>
            {
                // vPresence has no property named Id or vPresenceId, so EF Core's conventions find
                // no key. Without HasNoKey, model building would fail because no primary key is
                // defined.
                entity.HasNoKey();
            });

        

        }
    }





    /// <summary>
    /// Each property maps to a view column of the same name. Display names supply the labels that
    /// UI helpers show.
    /// </summary>
    public class vPresence
    {

        public string CExtUserId { get; set; }
        public int AnwesenheitGruppe_Id { get; set; }
        public int IstAnwesenheitGruppe_Id { get; set; }
        /// <summary>
        /// Int16 maps to a smallint column. If the column's type differs, reading the value fails.
        /// </summary>
        public Int16 IAnwesend { get; set; }

        /// <summary>
        /// Nullable, so a person with no recorded booking still yields a row.
        /// </summary>
        [Display(Name = "letzte Buchung")]
        public DateTime? DZeitpunkt { get; set; }

        /// <summary>
        /// Nullable, like DZeitpunkt, so a row may have no Zutrittsmeldung linked to it.
        /// </summary>
        public int? Zutrittsmeldung_Id { get; set; }

        [Display(Name = "Name")]
        public string CName { get; set; }
        public string CVorName { get; set; }
        public string CNachName { get; set; }

        /// <summary>
        /// Photo bytes are read in full with each row that is loaded.
        /// </summary>
        public byte[] Foto { get; set; }

        public int Person_id { get; set; }

        public string CAnwesenheitGruppe { get; set; }

        [Display(Name = "aktuelle Anwesenheitsgruppe")]
        public string CAnwesenheitGruppeIst { get; set; }
        public string CPersonenTyp { get; set; }
        public string CBemerkung { get; set; }

        /// <summary>
        /// These five free-text columns carry whatever values the view supplies.
        /// </summary>
        public string CFrei1 { get; set; }
        public string CFrei2 { get; set; }
        public string CFrei3 { get; set; }
        public string CFrei4 { get; set; }
        public string CFrei5 { get; set; }

    }

}
