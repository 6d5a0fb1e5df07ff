/*
 * Exposes one string State property that can be read and assigned.
 */
using System;

namespace PassMate.ViewModels
{
  internal interface ITombstonable
  {
    String State { get; set; }
  }
}
