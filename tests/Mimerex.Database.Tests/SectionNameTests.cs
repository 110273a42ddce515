using Microsoft.Data.SqlClient;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.Database.Tests;

// A service's full name (tHdSection.sHdSection, the name the tickets list and the reports show), rebuilt by
// spHdSection_UpdateName as tHdSection.CreateOrUpdate calls it after a service is saved.
public class SectionNameTests
{
    [Fact]
    public void RenamedServiceGivesItsChildItsPath()
    {
        using var connection = new SqlConnection(TestSqlServer.NewDatabase("SectionName"));
        connection.Open();
        using (var change = new SqlCommand(@"INSERT dbo.tHdSection (iHdSectionId, sHdSection, sHdSectionShort, liHdSectionParentHdSectionId, TicketTypeId)
            VALUES (901, N'Printers', N'Printers', 2, 1);
            UPDATE dbo.tHdSection SET sHdSectionShort = N'IT support' WHERE iHdSectionId = 2", connection))
            change.ExecuteNonQuery();

        using (var update = new SqlCommand("exec spHdSection_UpdateName @SectionId", connection))
        {
            update.Parameters.AddWithValue("@SectionId", 2);
            update.ExecuteNonQuery();
        }

        using var read = new SqlCommand("SELECT sHdSection FROM dbo.tHdSection WHERE iHdSectionId = 901", connection);
        Assert.Equal(@"IT support\Printers", read.ExecuteScalar());
    }
}
