/*
 * Lists the three kinds of detail: password, credit card and bank.
 */
namespace PassMate.Models {
  public enum DetailType {
    Password,
    CreditCard,
    Bank
  }
}
