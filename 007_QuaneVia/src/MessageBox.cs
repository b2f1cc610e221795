/*
 * Renders a typed status message into a WebForms PlaceHolder as an icon, a colored label with the
 * text and an optional return link. Callers set the properties first and then call montaPagina,
 * which reads them and appends controls. The type string picks the icon file and the text color.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Drawing;

namespace QuaneVia
{
    public class MessageBox
    {
        /// <summary>
        /// Matched case-sensitively in montaPagina against Erro, Alerta, Informacao and Sucesso;
        /// any other value renders no icon or label.
        /// </summary>
        private string strTipo = "Erro";
        private string strMensagem = "";
        /// <summary>
        /// When true, montaPagina adds a link to strUrlRetorno that shows strMensagemRetorno.
        /// </summary>
        private bool bRetornoAtivo = false;
        private string strUrlRetorno = "";
        private string strMensagemRetorno = "";
        /// <summary>
        /// Joined to the image file name with an extra slash, so the defaults give the src
        /// Bibliotecas/Imagens/mensagem//btn_error.gif.
        /// </summary>
        private string strDiretorioImagens = "Bibliotecas/Imagens/mensagem/";
        private string strImagemErro = "btn_error.gif";
        private string strImagemAlerta = "btn_alerta.gif";
        private string strImagemInformacao = "btn_informacao.gif";
        private string strImagemSucesso = "btn_sucesso.gif";

        public MessageBox()
        {
        }

        public string tipo
        {
            get { return this.strTipo; }
            set { this.strTipo = value; }
        }

        public string mensagem
        {
            get { return this.strMensagem; }
            set { this.strMensagem = value; }
        }

        public bool retornoAtivo
        {
            get { return this.bRetornoAtivo; }
            set { this.bRetornoAtivo = value; }
        }

        public string urlRetorno
        {
            get { return this.strUrlRetorno; }
            set { this.strUrlRetorno = value; }
        }

        public string mensagemRetorno
        {
            get { return this.strMensagemRetorno; }
            set { this.strMensagemRetorno = value; }
        }

        public string diretorioImagens
        {
            get { return this.strDiretorioImagens; }
            set { this.strDiretorioImagens = value; }

        }

        public string arquivoImagemErro
        {
            get { return this.strImagemErro; }
            set { this.strImagemErro = value; }
        }

        public string arquivoImagemAlerta
        {
            get { return this.strImagemAlerta; }
            set { this.strImagemAlerta = value; }
        }

        public string arquivoImagemInformacao
        {
            get { return this.strImagemInformacao; }
            set { this.strImagemInformacao = value; }
        }

        public string arquivoImagemSucesso
        {
            get { return this.strImagemSucesso; }
            set { this.strImagemSucesso = value; }
        }

        /// <summary>
        /// Appends to whatever ph already holds and never clears it, so calling this twice shows
        /// the message twice.
        /// </summary>
        public void montaPagina(PlaceHolder ph)
        {
            // Each branch adds the same pair of controls, an img literal and a Label, differing
            // only in image file and label color, given as RGB values.
            if (this.strTipo.Equals("Erro"))
            {
                ph.Controls.Add(new LiteralControl("<img hspace=\"5\" src=\"" + 
                    this.strDiretorioImagens + "/" +
                    this.strImagemErro + "\"" +
                    " border=\"0\" />"));

                Label lblTexto = new Label();
                lblTexto.Text = this.strMensagem;
                lblTexto.ForeColor = Color.FromArgb((int)255, (int)0, (int)0);
                ph.Controls.Add(lblTexto);
            }
            else
            {
                // Reached only when the type is not Erro; the nested ifs act as an else-if chain,
                // and at most one branch runs.
                if (this.strTipo.Equals("Alerta"))
                {
                    ph.Controls.Add(new LiteralControl("<img hspace=\"5\" src=\"" +
                        this.strDiretorioImagens + "/" +
                        this.strImagemAlerta + "\"" +
                        " border=\"0\" />"));

                    Label lblTexto = new Label();
                    lblTexto.Text = this.strMensagem;
                    lblTexto.ForeColor = Color.FromArgb((int)159, (int)96, (int)0);
                    ph.Controls.Add(lblTexto);
                }
                else
                {
                    if (this.strTipo.Equals("Informacao"))
                    {
                        ph.Controls.Add(new LiteralControl("<img hspace=\"5\" src=\"" +
                            this.strDiretorioImagens + "/" +
                            this.strImagemInformacao + "\"" +
                            " border=\"0\" />"));

                        Label lblTexto = new Label();
                        lblTexto.Text = this.strMensagem;
                        lblTexto.ForeColor = Color.FromArgb((int)0, (int)82, (int)155);
                        ph.Controls.Add(lblTexto);
                    }
                    else
                    {
                        if (this.strTipo.Equals("Sucesso"))
                        {
                            ph.Controls.Add(new LiteralControl("<img hspace=\"5\" src=\"" +
                                this.strDiretorioImagens + "/" +
                                this.strImagemSucesso + "\"" +
                                " border=\"0\" />"));

                            Label lblTexto = new Label();
                            lblTexto.Text = this.strMensagem;
                            lblTexto.ForeColor = Color.FromArgb((int)87, (int)142, (int)31);
                            ph.Controls.Add(lblTexto);
                        }
                    }
                }
            }

            // This line break is added for every type, including unmatched ones.
            ph.Controls.Add(new LiteralControl("<br>"));
            // The link is set off by two line breaks above and two below.
            if (this.bRetornoAtivo)
            {
                ph.Controls.Add(new LiteralControl("<br>"));
                ph.Controls.Add(new LiteralControl("<br>"));

                ph.Controls.Add(new LiteralControl("<a href=\"" + 
                    this.strUrlRetorno + "\">" + 
                    this.strMensagemRetorno + "</a>"));

                ph.Controls.Add(new LiteralControl("<br>"));
                ph.Controls.Add(new LiteralControl("<br>"));
            }
        }
    }
}
