// Stand-in for the Windows certificate selection dialog, which Mono lacks (there
// X509Certificate2UI.SelectFromCollection throws NotImplementedException). It is a plain
// Windows Forms dialog, compiled only off Windows; on Windows the real dialog stays.
using System;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates,
                                                                      String title,
                                                                      String message,
                                                                      X509SelectionFlag selectionFlag)
        {
            X509Certificate2Collection selectedCertificates = new X509Certificate2Collection();

            using (Form form = new Form())
            {
                ListView list = new ListView();
                list.View = View.Details;
                list.FullRowSelect = true;
                list.HideSelection = false;
                list.MultiSelect = selectionFlag == X509SelectionFlag.MultiSelection;
                list.Dock = DockStyle.Fill;
                list.Columns.Add("Subject", 220);
                list.Columns.Add("Issuer", 220);
                list.Columns.Add("Expiry date", 120);

                foreach (X509Certificate2 certificate in certificates)
                {
                    ListViewItem item = new ListViewItem(new String[] {
                        certificate.GetNameInfo(X509NameType.SimpleName, false),
                        certificate.GetNameInfo(X509NameType.SimpleName, true),
                        certificate.NotAfter.ToShortDateString() });
                    item.Tag = certificate;
                    list.Items.Add(item);
                }

                if (list.Items.Count > 0)
                {
                    list.Items[0].Selected = true;
                }

                Label label = new Label();
                label.Text = message;
                label.Dock = DockStyle.Top;

                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                Button cancel = new Button();
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;

                FlowLayoutPanel buttons = new FlowLayoutPanel();
                buttons.FlowDirection = FlowDirection.RightToLeft;
                buttons.Dock = DockStyle.Bottom;
                buttons.Height = 36;
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);

                form.Text = title;
                form.Width = 600;
                form.Height = 300;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Controls.Add(list);
                form.Controls.Add(label);
                form.Controls.Add(buttons);

                if (form.ShowDialog() == DialogResult.OK)
                {
                    foreach (ListViewItem item in list.SelectedItems)
                    {
                        selectedCertificates.Add((X509Certificate2)item.Tag);
                    }
                }
            }

            return selectedCertificates;
        }
    }
}
