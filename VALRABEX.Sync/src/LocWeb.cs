/*
 * Walks a web control tree and handles Label, Button and CheckBox controls whose Text starts with
 * "$". That whole text, "$" included, is passed to LS.S and replaced by its result; other texts
 * and control types are left unchanged.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace VALRABEX.Sync {
  public static class LocWeb {
    public static void Localize(Control c, bool recursive, Common.Locale.LocState LS) {
      if (c is Label) {
        Label l = c as Label;
        if (!String.IsNullOrEmpty(l.Text) && l.Text.StartsWith("$")) {
          l.Text = LS.S(l.Text);
        }
      }
      if (c is Button) {
        Button b = c as Button;
        if (!String.IsNullOrEmpty(b.Text) && b.Text.StartsWith("$")) {
          b.Text = LS.S(b.Text);
        }
      }
      if (c is CheckBox) {
        CheckBox b = c as CheckBox;
        if (!String.IsNullOrEmpty(b.Text) && b.Text.StartsWith("$")) {
          b.Text = LS.S(b.Text);
        }
      }

      // Children are visited depth-first with the same flag.
      if (recursive) {
        foreach (Control child in c.Controls) {
          Localize(child, recursive, LS);
        }
      }
    }

  }
}
