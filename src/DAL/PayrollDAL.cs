/*
 * Reads the detail lines of one bank pay submission (bank code, employee, account and amount) into
 * PayrollBankFileEntity objects.
 */
using System;
using System.Collections.Generic;
using CYRINO.CORE.Entities;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;

namespace CYRINO.CORE.DAL
{
    public class PayrollDAL : BaseDAL
    {
        public static List<PayrollBankFileEntity> GetPayrollBankFile(string BankSubmissionID)
        {
            Database db = BaseDAL.CreateDatabase();

            string sqlCommand = "SELECT ID, BankCode, EmployeeID, AccountNumber, AccountName, Amount "
                + "FROM LT_PAY_BankPaySubmissionDetail "
                + "WHERE BankPaySubmissionID = @BankSubmissionID";

            DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
            db.AddInParameter(dbCommand, "BankSubmissionID", DbType.String, BankSubmissionID);

            List<PayrollBankFileEntity> bankFileList = new List<PayrollBankFileEntity>();

            try
            {
                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        bankFileList.Add(new PayrollBankFileEntity
                        {
                            ID = DataReaderString(dataReader, "ID", ""),
                            BankCode = DataReaderString(dataReader, "BankCode", ""),
                            EmployeeID = DataReaderString(dataReader, "EmployeeID", ""),
                            AccountNumber = DataReaderString(dataReader, "AccountNumber", ""),
                            AccountName = DataReaderString(dataReader, "AccountName", ""),
                            Amount = DataReaderDecimal(dataReader, "Amount", 0)
                        });
                    }
                }

                return bankFileList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
