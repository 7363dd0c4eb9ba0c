/*
 * Covers two low-level helpers: the row version wrapper used to detect changed rows, and the
 * extension that flattens an exception chain into one message. Each data test writes through one
 * context and reads back through a fresh one. That way the values checked come from the store and
 * not from entities already held in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BasicUtils;
using MSWData;
using Xunit;

namespace SupervisorDashboards.Tests
{
    public class OsnovaTests : Baza
    {
        [Fact]
        public void EntitetSeCitaSaVerzijomReda()
        {
            // The first context is disposed before the second opens, so the read below cannot be
            // served from this context's tracked entities.
            using (var ent = Model())
            {
                ent.Artikli.Add(new Artikli { artID = 7, artikal = "A-7", opis = "Kutija" });
                ent.KorpeArtikli.Add(new KorpeArtikli { kpID = 3, artID = 7, kolicina = 2, vreme = DateTime.Today });
                ent.SaveChanges();
            }

            using (var ent = Model())
            {
                var kp = ent.KorpeArtikli.Single();
                Assert.Equal(7, kp.artID);
                Assert.Equal(2, kp.kolicina);
                // The version column is never set here, so a non-null value shows the store filled
                // it in on insert.
                Assert.NotNull(kp.version);
                // The tracked read and the AsNoTracking read come back as separate arrays.
                // Comparing them through SQLRowVersion compares their contents rather than their
                // references.
                Assert.Equal((SQLRowVersion)kp.version, (SQLRowVersion)ent.KorpeArtikli.AsNoTracking().Single().version);
            }
        }

        [Fact]
        public void VerzijaRedaSePorediPoBajtovima()
        {
            SQLRowVersion a = new byte[] { 0, 0, 0, 0, 0, 0, 1, 0 };
            SQLRowVersion b = new byte[] { 0, 0, 0, 0, 0, 0, 1, 0 };
            SQLRowVersion veca = new byte[] { 0, 0, 0, 0, 0, 0, 1, 1 };
            // The bytes are compared from left to right, most significant first. So 0,…,1,0,0
            // outranks 0,…,0,1,1 even though the later array holds more set bytes.
            SQLRowVersion najveca = new byte[] { 0, 0, 0, 0, 0, 1, 0, 0 };

            Assert.True(a == b);
            Assert.False(a != b);
            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.True(a != veca);
            Assert.True(a.CompareTo(veca) < 0);
            Assert.True(najveca.CompareTo(veca) > 0);
            // Max must hand back the very instance it picked, not an equal copy.
            Assert.Same(najveca, new List<SQLRowVersion> { a, najveca, veca }.Max());
        }

        [Fact]
        public void PraznaVerzijaRedaOstajeNull()
        {
            // A null array converts to a null SQLRowVersion, and back to a null array, instead of
            // an empty version.
            SQLRowVersion nema = (byte[])null;
            byte[] bajtovi = nema;
            SQLRowVersion a = new byte[] { 1 };

            Assert.Null(nema);
            Assert.Null(bajtovi);
            Assert.True(nema == null);
            Assert.True(a != null);
            Assert.False(a.Equals(null));
            // Any real version sorts above null.
            Assert.True(a.CompareTo(null) > 0);
        }

        [Fact]
        public void PorukaGreskeSadrziUnutrasnjePoruke()
        {
            var ex = new Exception("Spolja.", new InvalidOperationException("Sredina.", new Exception("Baza odbija.")));

            // Messages are taken from the outer exception inward and joined with single spaces. A
            // null exception yields an empty string rather than throwing.
            Assert.Equal("Spolja. Sredina. Baza odbija.", ex.ExtractMessage());
            Assert.Equal("", ExceptionProcessing.ExtractMessage(null));
        }
    }
}
