using System.IO;
using Dorsavan.UpdateWebCategories;
using Xunit;

namespace Dorsavan.Tests.Data
{
    public class UpdateWebCategoriesTests
    {
        /// <summary>
        /// A line starting with -- is a comment. Each [Name - WorkingType] header opens a category,
        /// and the lines under it are its domain patterns. That is three patterns in two
        /// categories.
        /// </summary>
        private const string CategoryFile =
            "-- web categories\r\n[News - Working]\r\n*.news.example\r\n*.example\r\n\r\n[Games - NonWorking]\r\n*.play.example\r\n";

        [Fact]
        public void UpdateDbLoadsTheCategoriesAndLinksKnownDomainsToTheLongestPattern()
        {
            using (var db = new TempDb())
            {
                // Domain 1 matches only News patterns. Domain 2 matches *.play.example (Games) and
                // *.example (News), so the longer pattern has to win. Domain 3 matches none.
                db.Scalar("INSERT INTO tbl_WebDomain (Id, Name) VALUES (1, 'www.news.example'), (2, 'www.play.example'), (3, 'other.org')");
                string file = Path.Combine(db.Folder, "categories.txt");
                File.WriteAllText(file, CategoryFile);

                new UpdateCategory(db.ConnectionString).UpdateDb(file);

                Assert.Equal(2L, db.Count("tbl_WebCategory"));
                Assert.Equal(3L, db.Count("tbl_WebCategoryDomain"));
                Assert.Equal("Working", db.Scalar("SELECT t.Name FROM tbl_WebCategory c JOIN tbl_WorkingType t ON t.Id = c.WorkingTypeId WHERE c.Name = 'News'"));
                Assert.Equal("News", db.Scalar("SELECT c.Name FROM tbl_WebDomainWebCategoryDomain l JOIN tbl_WebCategory c ON c.Id = l.WebCategoryDomainId WHERE l.WebDomainId = 1"));
                Assert.Equal("Games", db.Scalar("SELECT c.Name FROM tbl_WebDomainWebCategoryDomain l JOIN tbl_WebCategory c ON c.Id = l.WebCategoryDomainId WHERE l.WebDomainId = 2"));
                Assert.Equal(0L, db.Scalar("SELECT COUNT(*) FROM tbl_WebDomainWebCategoryDomain WHERE WebDomainId = 3"));
                // The view gives each domain the type of its category, and Neutral without one.
                Assert.Equal("NonWorking", db.Scalar("SELECT t.Name FROM view_WebDomainWorkingType v JOIN tbl_WorkingType t ON t.Id = v.WorkingTypeId WHERE v.WebDomainId = 2"));
                Assert.Equal("Neutral", db.Scalar("SELECT t.Name FROM view_WebDomainWorkingType v JOIN tbl_WorkingType t ON t.Id = v.WorkingTypeId WHERE v.WebDomainId = 3"));
            }
        }

        [Fact]
        public void ACategoryChangedByTheUserKeepsItsWorkingTypeAndTheOthersFollowTheFile()
        {
            using (var db = new TempDb())
            {
                string file = Path.Combine(db.Folder, "categories.txt");
                File.WriteAllText(file, CategoryFile);
                new UpdateCategory(db.ConnectionString).UpdateDb(file);
                // The user change sets IsChangedByUser and a working type (3) that the file never
                // gives.
                db.Scalar("UPDATE tbl_WebCategory SET IsChangedByUser = 1, WorkingTypeId = 3 WHERE Name = 'News'");

                // The file now swaps both working types.
                File.WriteAllText(file, CategoryFile.Replace("News - Working", "News - NonWorking").Replace("Games - NonWorking", "Games - Working"));
                new UpdateCategory(db.ConnectionString).UpdateDb(file);

                // News keeps the user's type 3, while Games follows the file to Working (1).
                Assert.Equal(3L, db.Scalar("SELECT WorkingTypeId FROM tbl_WebCategory WHERE Name = 'News'"));
                Assert.Equal(1L, db.Scalar("SELECT WorkingTypeId FROM tbl_WebCategory WHERE Name = 'Games'"));
            }
        }
    }
}
