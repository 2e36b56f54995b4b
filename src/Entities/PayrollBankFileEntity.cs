/*
 * One payment line for a bank file: bank code, employee, account name and number, and a decimal
 * amount.
 */
namespace CYRINO.CORE.Entities
{
    public class PayrollBankFileEntity
    {
        public string ID { get; set; }
        public string BankCode { get; set; }
        public string EmployeeID { get; set; }
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        public decimal Amount { get; set; }
    }
}
