/*
 * Checks that the payroll bank file lines of one submission are read back by the submission ID,
 * with text, quotes and decimal amounts unchanged. The ID is passed as a value: an ID carrying SQL
 * text matches nothing.
 */
using System;
using System.Linq;
using CYRINO.CORE.DAL;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// The payroll bank file (J21).
    /// </summary>
    public class PayrollTests
    {
        [Fact]
        public void BankFileLinesOfOneSubmissionAreReadBack()
        {
            string key = Guid.NewGuid().ToString("N");
            // The second line belongs to a submission whose ID only starts with the key, so an
            // exact match on the key must leave it out.
            TestDb.Execute("INSERT INTO LT_PAY_BankPaySubmissionDetail (ID, BankPaySubmissionID, BankCode, EmployeeID, AccountNumber, AccountName, Amount) VALUES "
                + "(@p0 || '-1', @p0, 'ANZ', 'E1', '0101', 'O''Neil', 1234.56), (@p0 || '-2', @p0 || 'x', 'ANZ', 'E2', '0202', 'Other', 1)", key);
            var line = PayrollDAL.GetPayrollBankFile(key).Single();
            Assert.Equal(new[] { key + "-1", "ANZ", "E1", "0101", "O'Neil" }, new[] { line.ID, line.BankCode, line.EmployeeID, line.AccountNumber, line.AccountName });
            Assert.Equal(1234.56m, line.Amount);
            // The SQL-shaped ID is compared as a plain value, so no submission matches and the
            // result is empty.
            Assert.Empty(PayrollDAL.GetPayrollBankFile("'" + key + "' OR 1=1"));
            // The LIKE prefix also removes the line of the submission whose ID is key plus "x".
            TestDb.Execute("DELETE FROM LT_PAY_BankPaySubmissionDetail WHERE BankPaySubmissionID LIKE @p0 || '%'", key);
        }
    }
}
