/*
 * Describes a details view model: a name, URL, note and icon id, plus separate item collections
 * for password, credit card, banking and other details.
 */
using System;
using System.Collections.ObjectModel;

namespace PassMate.ViewModels {
  internal interface IDetailsViewModel {
    String Name { get; set; }

    ObservableCollection<DetailsItemViewModel> Password { get; }
    ObservableCollection<DetailsItemViewModel> CreditCard { get; }
    ObservableCollection<DetailsItemViewModel> Banking { get; }

    ObservableCollection<OtherDetailsItemViewModel> OtherItems { get; }

    string Url { get; set; }
    string Note { get; set; }

    int IconId { get; set; }
  }
}
