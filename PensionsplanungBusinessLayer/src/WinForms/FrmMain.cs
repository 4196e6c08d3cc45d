/*
 * Builds the main window around a MainModel: a TreeView whose node Tags hold the model objects, a
 * PropertyGrid that edits the selected one, and a ToolStrip of commands. Each command works on the
 * selected node or its nearest ancestor of the needed type, found by walking Parent links, and
 * then calls the model. Afterwards ZeigeBaum rebuilds the whole tree and reselects an object,
 * which refreshes the editor and the button states. A button's Tag holds the type that must be
 * selected or above the selection for it to be enabled; a null Tag keeps it enabled.
 */
using Pensionsplanung.BusinessLayer;
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace Pensionsplanung.WinForms
{
    /// <summary>
    /// Hauptfenster: Baum der Berater, Kunden, Szenarien (mit ihren speziellen Buchungen) und
    /// Vermögenssteuersätze, rechts der Editor des gewählten Objekts, oben die Befehle.
    /// </summary>
    public class FrmMain : Form
    {
        private readonly MainModel _model;
        /// <summary>
        /// HideSelection false keeps the selected node highlighted while the PropertyGrid has the
        /// focus.
        /// </summary>
        private readonly TreeView _baum = new TreeView { Name = "baum", Dock = DockStyle.Fill, HideSelection = false };
        private readonly PropertyGrid _editor = new PropertyGrid { Name = "editor", Dock = DockStyle.Fill };
        private readonly ToolStrip _leiste = new ToolStrip { LayoutStyle = ToolStripLayoutStyle.Flow };

        public FrmMain(MainModel model)
        {
            _model = model;
            Text = "Pensionsplanung " + model.Version;
            Size = new Size(1000, 650);
            SplitContainer teiler = new SplitContainer { Dock = DockStyle.Fill };
            teiler.Panel1.Controls.Add(_baum);
            teiler.Panel2.Controls.Add(_editor);
            Controls.Add(teiler);
            // The ToolStrip docks to the top by default; being added last, it is docked first, so
            // the Fill split container gets only the space below it.
            Controls.Add(_leiste);

            // Tag eines Knopfs: was gewählt sein muss, damit er gilt
            Knopf("Neuer Berater", null, NeuerBerater);
            Knopf("Neuer Kunde", typeof(Berater), () =>
            {
                TextBox kanton = new TextBox();
                if (Frage("Kanton (Präfix der Standardsätze)", kanton))
                    NeuerKunde(kanton.Text);
            });
            Knopf("Neues Szenario", typeof(Kunde), NeuesSzenario);
            Knopf("Szenario kopieren", typeof(Szenario), SzenarioKopieren);
            // The first type is preselected, so OK yields a chosen Buchungstyp without a further
            // check.
            Knopf("Neue Buchung", typeof(Szenario), () =>
            {
                ComboBox typen = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                typen.Items.AddRange(_model.Buchungstypen.ToArray());
                typen.SelectedIndex = 0;
                if (Frage("Buchungstyp", typen))
                    NeueBuchung((Buchungstyp)typen.SelectedItem);
            });
            Knopf("Neuer Steuersatz", typeof(Kunde), NeuerSteuersatz);
            // typeof(object) enables Speichern and Löschen whenever any node is selected, since
            // every Tag is an object; this keeps SelectedNode non-null in those handlers.
            Knopf("Speichern", typeof(object), Speichern);
            Knopf("Löschen", typeof(object), Loeschen);
            Knopf("Export", typeof(Szenario), Exportieren);
            Knopf("Exporte pro Jahr", null, () => ExporteProJahr().ShowDialog(this));
            Knopf("Sprache", null, () =>
            {
                FrmSelectCulture frm = new FrmSelectCulture();
                if (frm.ShowDialog(this) == DialogResult.OK)
                    SpracheWechseln(frm.SelectedCulture);
            });

            // Every change of selection, including the one ZeigeBaum makes through Waehle,
            // refreshes the editor and the button states.
            _baum.AfterSelect += (s, e) => Zeige();
            _editor.PropertyValueChanged += (s, e) =>
            {
                // eine geänderte Buchung schreibt UpdateSzenario neu
                if (_editor.SelectedObject is SpezielleBuchung sb)
                    sb.IsSaved = false;
                // Only the label of the edited node is rebuilt, not the whole tree, so the
                // selection and the expansion stay as they are.
                _baum.SelectedNode.Text = Beschriftung(_editor.SelectedObject);
            };

            // geladene Sätze stehen schon in der Datenbank: Speichern ändert sie, statt sie einzufügen
            foreach (Berater b in model.Berater)
                foreach (Kunde k in b.Kunden)
                    Gespeichert(k);
            // With null nothing is selected, so the editor starts empty and only the buttons with
            // a null Tag are enabled.
            ZeigeBaum(null);
        }

        internal void NeuerBerater()
        {
            Berater berater = new Berater();
            _model.AddBerater(berater);
            ZeigeBaum(berater);
        }

        /// <summary>
        /// The button is enabled only with a Berater at or above the selection, so Finde returns
        /// one; whatever rates the model gave the new Kunde are marked saved, and the Kunde is
        /// added to the Berater's list here.
        /// </summary>
        internal void NeuerKunde(string praefix)
        {
            Berater berater = Finde<Berater>();
            Kunde kunde = new Kunde(berater.BeraterId);
            _model.AddKunde(kunde, praefix);
            Gespeichert(kunde);
            berater.Kunden.Add(kunde);
            ZeigeBaum(kunde);
        }

        internal void NeuesSzenario()
        {
            ZeigeBaum(_model.AddSzenario(Finde<Kunde>()));
        }

        internal void SzenarioKopieren()
        {
            Szenario alt = Finde<Szenario>();
            // The copy goes to the original's own Kunde, taken from the Szenario rather than from
            // the tree.
            Szenario kopie = _model.AddSzenario(alt.GetKunde(), alt);
            // die kopierten Buchungen (IsSaved false) speichert erst UpdateSzenario
            _model.UpdateSzenario(kopie);
            ZeigeBaum(kopie);
        }

        /// <summary>
        /// The booking only joins the scenario's list in memory; it reaches the database when
        /// Speichern runs on it or on its Szenario, both through UpdateSzenario.
        /// </summary>
        internal void NeueBuchung(Buchungstyp typ)
        {
            Szenario szenario = Finde<Szenario>();
            SpezielleBuchung buchung = new SpezielleBuchung(Guid.NewGuid(), szenario, typ);
            szenario.SpezielleBuchungen.Add(buchung);
            ZeigeBaum(buchung);
        }

        /// <summary>
        /// Nothing here marks the new rate as saved, which is how Speichern later tells a new rate
        /// (insert) from a loaded one (update).
        /// </summary>
        internal void NeuerSteuersatz()
        {
            Kunde kunde = Finde<Kunde>();
            Vermoegenssteuer satz = new Vermoegenssteuer(Guid.NewGuid(), "", 0, 0, kunde.KundeId);
            kunde.Vermoegenssteuer.Add(satz);
            ZeigeBaum(satz);
        }

        internal void Speichern()
        {
            object o = _baum.SelectedNode.Tag;
            if (o is Berater b)
                _model.UpdateBerater(b);
            else if (o is Kunde k)
                _model.UpdateKunde(k);
            else if (o is Szenario s)
                _model.UpdateSzenario(s);
            else if (o is SpezielleBuchung)
                _model.UpdateSzenario(Finde<Szenario>());
            else if (o is Vermoegenssteuer v && v.IsSaved)
                _model.UpdateVermoegenssteuer(v);
            else if (o is Vermoegenssteuer neu)
                _model.AddVermoegenssteuersaetz(neu);
            // Rebuilding the tree shows the saved labels, and the same object is selected again.
            ZeigeBaum(o);
        }

        internal void Loeschen()
        {
            // The parent's object is read before deleting so it can be reselected afterwards; for
            // a top-level Berater it is null and nothing stays selected.
            object o = _baum.SelectedNode.Tag;
            object eltern = _baum.SelectedNode.Parent?.Tag;
            if (o is Berater b)
                _model.DeleteBerater(b);
            else if (o is Kunde k)
                _model.DeleteKunde(k);
            else if (o is Szenario s)
                _model.DeleteSzenario(s);
            else if (o is SpezielleBuchung sb)
                _model.DeleteSpezielleBuchung(sb);
            else if (o is Vermoegenssteuer v)
            {
                _model.DeleteSteuersatz(v);
                // Only a rate is also removed from an in-memory list here; for the other types
                // this method changes no list.
                Finde<Kunde>().Vermoegenssteuer.Remove(v);
            }
            ZeigeBaum(eltern);
        }

        internal void Exportieren()
        {
            _model.ExportSzenario2Excel(Finde<Szenario>());
        }

        /// <summary>
        /// Returns the dialog without showing it; each call queries GetAnzahlExporte again, so the
        /// counts are current when it opens.
        /// </summary>
        internal Form ExporteProJahr()
        {
            Form dialog = new Form { Text = "Exporte pro Jahr", Size = new Size(300, 300) };
            dialog.Controls.Add(new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, DataSource = _model.GetAnzahlExporte().ToBindingList() });
            return dialog;
        }

        /// <summary>
        /// Saves the choice first, then sets both cultures of the current thread and reloads the
        /// booking types so they are read under the new culture; the tree is then redrawn with the
        /// edited object selected again.
        /// </summary>
        internal void SpracheWechseln(string kultur)
        {
            Config.Default.CurrentCulture = kultur;
            Config.Default.Save();
            CultureInfo ci = new CultureInfo(kultur);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            _model.ReloadBuchungstypen();
            ZeigeBaum(_editor.SelectedObject);
        }

        /// <summary>
        /// Wählt den Knoten des Objekts (null: keinen) und zeigt es im Editor.
        /// </summary>
        internal void Waehle(object o)
        {
            // Suche compares references, so o must be the very object held in the model; an equal
            // copy is not found and leaves nothing selected.
            _baum.SelectedNode = Suche(_baum.Nodes, o);
            Zeige();
        }

        private void ZeigeBaum(object auswahl)
        {
            // All nodes are cleared and built anew with repainting suspended, so no state of the
            // old nodes survives; ExpandAll then opens every level.
            _baum.BeginUpdate();
            _baum.Nodes.Clear();
            foreach (Berater b in _model.Berater)
            {
                TreeNode nb = Knoten(_baum.Nodes, b);
                foreach (Kunde k in b.Kunden)
                {
                    TreeNode nk = Knoten(nb.Nodes, k);
                    foreach (Szenario s in k.Szenarien)
                    {
                        TreeNode ns = Knoten(nk.Nodes, s);
                        foreach (SpezielleBuchung sb in s.SpezielleBuchungen)
                            Knoten(ns.Nodes, sb);
                    }
                    // Rates are added after the scenarios, so under a Kunde they always appear
                    // below them.
                    foreach (Vermoegenssteuer v in k.Vermoegenssteuer)
                        Knoten(nk.Nodes, v);
                }
            }
            _baum.ExpandAll();
            _baum.EndUpdate();
            Waehle(auswahl);
        }

        private void Zeige()
        {
            _editor.SelectedObject = _baum.SelectedNode?.Tag;
            // Example: Neue Buchung stays enabled while a SpezielleBuchung is selected, because
            // Finde reaches the Szenario above it.
            foreach (ToolStripItem knopf in _leiste.Items)
                knopf.Enabled = knopf.Tag == null || Finde((Type)knopf.Tag) != null;
        }

        /// <summary>
        /// Das gewählte Objekt oder sein nächster Vorfahr im Baum vom Typ typ.
        /// </summary>
        private object Finde(Type typ)
        {
            // IsInstanceOfType also accepts subclasses, and a null Tag matches no type.
            for (TreeNode n = _baum.SelectedNode; n != null; n = n.Parent)
                if (typ.IsInstanceOfType(n.Tag))
                    return n.Tag;
            return null;
        }

        private T Finde<T>()
        {
            // For the class types used here, a missing match casts to null, so callers get null
            // when no node of type T is on the path.
            return (T)Finde(typeof(T));
        }

        private static TreeNode Suche(TreeNodeCollection knoten, object o)
        {
            foreach (TreeNode n in knoten)
            {
                // Depth-first: a node is checked before its children, and the first match in tree
                // order is returned.
                TreeNode treffer = n.Tag == o ? n : Suche(n.Nodes, o);
                if (treffer != null)
                    return treffer;
            }
            return null;
        }

        private static TreeNode Knoten(TreeNodeCollection knoten, object o)
        {
            TreeNode n = knoten.Add(Beschriftung(o));
            n.Tag = o;
            return n;
        }

        private static string Beschriftung(object o)
        {
            // A booking with VonJahr 2030, BisJahr 2035 and Betrag 5000 reads as its type, then
            // "2030-2035: 5000".
            string text = o is Szenario s ? s.Titel
                : o is SpezielleBuchung sb ? sb.Buchungstyp + " " + sb.VonJahr + "-" + sb.BisJahr + ": " + sb.Betrag
                : o is Vermoegenssteuer v ? "Vermögenssteuer ab " + v.Vermoegen + ": " + v.Zinssatz
                : o.ToString();
            // A blank label becomes "(neu)", for example for a new Szenario whose title is still
            // empty.
            return String.IsNullOrWhiteSpace(text) ? "(neu)" : text;
        }

        /// <summary>
        /// Used for loaded customers and for each new one after AddKunde, so that Speichern updates
        /// these rates instead of inserting them again.
        /// </summary>
        private static void Gespeichert(Kunde kunde)
        {
            foreach (Vermoegenssteuer v in kunde.Vermoegenssteuer)
                v.IsSaved = true;
        }

        private void Knopf(string text, Type noetig, Action aktion)
        {
            _leiste.Items.Add(new ToolStripButton(text, null, (s, e) => aktion()) { Tag = noetig });
        }

        /// <summary>
        /// Kleiner Dialog mit einem Eingabefeld; true bei OK.
        /// </summary>
        private bool Frage(string titel, Control feld)
        {
            // Only the OK button sets a DialogResult, and Enter triggers it as the AcceptButton;
            // closing the window any other way returns false.
            Form dialog = new Form { Text = titel, ClientSize = new Size(320, 60), FormBorderStyle = FormBorderStyle.FixedDialog };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            feld.Dock = DockStyle.Top;
            dialog.Controls.Add(ok);
            dialog.Controls.Add(feld);
            dialog.AcceptButton = ok;
            return dialog.ShowDialog(this) == DialogResult.OK;
        }
    }
}
