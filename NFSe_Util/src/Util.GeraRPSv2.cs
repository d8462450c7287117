/*
 * Builds one RPS in the ABRASF 2.x style XML for a municipality, then signs it with the
 * certificate or returns it unsigned, depending on which provider table lists the municipality
 * code. geraRPSv2 picks the first table whose IndexOf finds the code. It sets the namespace
 * declaration and the lot and RPS Id attributes, builds the XML through criaRPSv2 or a
 * provider-specific builder, and then calls Assinar or AssinarURI. Unsigned branches return 5300,
 * and an unlisted municipality returns 5810.
 */
using System;

namespace NFSe_Util
{
	public partial class Util : NFSeLibrary_Interface
	{
		/// <summary>
		/// _input is a fixed-width record whose first 15 characters, next five and character at 20
		/// feed the Id attributes. An input shorter than those fields makes Substring throw
		/// ArgumentOutOfRangeException instead of returning a code. _namespaces and _Id go back to
		/// the caller alongside the XML.
		/// </summary>
		private int geraRPSv2(string cMunicipio, string _input, string nomeCertificado, string lote, string _senha, string _fraseSecreta, string _ambiente, out string RPSAssinado, out string _namespaces, out string _Id, out string msgResultado)
		{
			string idRps = "";
			string xmlRps = "";
			RPSAssinado = "";
			msgResultado = "";
			int argRetorno = 0;
			// Tables are tested in this order and the first hit wins, so a code listed in two
			// tables uses the earlier branch. A hit needs IndexOf greater than zero, so a code
			// found at position 0 of a table falls through to the next test.
			if (TabMunCoplan.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				_Id = "Id=\"lote_" + lote.Trim() + "\"";
				// Trim drops only spaces, so leading zeros stay: an input starting with
				// "000000000000123" followed by "A    " gives Id="rps_000000000000123A".
				idRps = "Id=\"rps_" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				// AssinarURI gets the same id without the Id="..." wrapper; both strings come from
				// the same substrings and must be changed together.
				RPSAssinado = AssinarURI(xmlRps, "rps_" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim(), nomeCertificado, out argRetorno, out msgResultado);
				return argRetorno;
			}
			if (TabMunfintelISS.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\"";
				_Id = "Id=\"lote_" + lote.Trim() + "\"";
				idRps = "Id=\"rps_" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				RPSAssinado = AssinarURI(xmlRps, "rps_" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim(), nomeCertificado, out argRetorno, out msgResultado);
				return argRetorno;
			}
			if (TabMunLINK3.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				_Id = "Id=\"lote" + lote.Trim() + "\"";
				// This RPS id uses only the first 15 characters, with no series, and the lot id
				// has no underscore.
				idRps = "Id=\"Id" + _input.Substring(0, 15).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				RPSAssinado = AssinarURI(xmlRps, "Id" + _input.Substring(0, 15).Trim(), nomeCertificado, out argRetorno, out msgResultado);
				return argRetorno;
			}
			if (TabMunAMTEC.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://nfse.goiania.go.gov.br/xsd/nfse_gyn_v02.xsd\"";
				_Id = "Id=\"lote_" + lote.Trim() + "\"";
				idRps = "Id=\"Id" + _input.Substring(0, 15).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				RPSAssinado = AssinarURI(xmlRps, "Id" + _input.Substring(0, 15).Trim(), nomeCertificado, out argRetorno, out msgResultado);
				return argRetorno;
			}
			if (TabMunDigiFred.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				_Id = "Id=\"lote" + lote.Trim() + "\"";
				idRps = "Id=\"rps" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				// Assinar is given the element name InfDeclaracaoPrestacaoServico and the
				// attribute name Id rather than a reference string.
				RPSAssinado = Assinar(xmlRps, "InfDeclaracaoPrestacaoServico", "Id", nomeCertificado, out argRetorno, out msgResultado);
				return argRetorno;
			}
			if (TabMunISSe.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				_Id = "Id=\"lote" + lote.Trim() + "\"";
				idRps = "Id=\"rps" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				// The XML is returned unsigned with 5300 in place of a signer code, and
				// msgResultado stays empty.
				RPSAssinado = xmlRps;
				return 5300;
			}
			if (TabMunFiorilli.IndexOf(cMunicipio) > 0 || TabGovDigital.IndexOf(cMunicipio) > 0 || TabMunJP.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				_Id = "Id=\"lote" + lote.Trim() + "\"";
				idRps = "Id=\"rps" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				RPSAssinado = Assinar(xmlRps, "InfDeclaracaoPrestacaoServico", "Id", nomeCertificado, out argRetorno, out msgResultado);
				return argRetorno;
			}
			if (TabMunSAATRI.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				_Id = "Id=\"Lote" + lote.Trim() + "\"";
				// Appends the single character at position 20 after the 15- and 5-character
				// fields, so _input must hold at least 21 characters.
				idRps = "Id=\"RPS_" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + _input.Substring(20, 1).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				RPSAssinado = xmlRps;
				return 5300;
			}
			if (TabMunSistemas4R.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				_Id = "Id=\"lote" + lote.Trim() + "\"";
				idRps = "Id=\"rps" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				RPSAssinado = AssinarURI(xmlRps, "rps" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim(), nomeCertificado, out argRetorno, out msgResultado);
				return argRetorno;
			}
			if (TabMunTECNOS.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "";
				// long.Parse throws unless lote is numeric, then the value is zero-padded to 16
				// digits: lote "42" becomes "0000000000000042". Reading 14 characters at 2325
				// means _input must be at least 2339 characters long.
				_Id = "Id=\"R1" + _input.Substring(21, 4) + _input.Substring(2325, 14) + string.Format("{0:0000000000000000}", long.Parse(lote)) + "\"";
				// Here idRps is a bare value with no Id=" wrapper, built from the first 15
				// characters parsed as a number, and it goes to criaRPSTECNOSv2 instead of
				// criaRPSv2.
				idRps = "R1" + _input.Substring(2325, 14) + string.Format("{0:0000000000000000}", long.Parse(_input.Substring(0, 15)));
				xmlRps = criaRPSTECNOSv2(_input, idRps);
				RPSAssinado = Assinar(xmlRps, "InfDeclaracaoPrestacaoServico", "Id", nomeCertificado, out argRetorno, out msgResultado);
				// Strips this exact declaration and namespaced Rps opening tag, leaving a bare
				// <Rps>; if the signed text differs by any character, nothing is replaced.
				RPSAssinado = RPSAssinado.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?><Rps xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Rps>");
				return argRetorno;
			}
			if (TabMunSuperNova.IndexOf(cMunicipio) > 0)
			{
				// The namespace string carries a leading space, and it is not passed to
				// criaRPSSuperNovaV2, which takes the environment, password and secret phrase
				// instead.
				_namespaces = " xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				_Id = "Id=\"Lote" + lote.Trim() + "\"";
				idRps = "Id=\"RPS_" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + _input.Substring(20, 1).Trim() + "\"";
				xmlRps = criaRPSSuperNovaV2(_input, idRps, _ambiente, _senha, _fraseSecreta);
				RPSAssinado = xmlRps;
				return 5300;
			}
			if (TabMunAgili.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				_Id = "Id=\"Lote" + lote.Trim() + "\"";
				idRps = "Id=\"RPS_" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + _input.Substring(20, 1).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				RPSAssinado = xmlRps;
				return 5300;
			}
			if (TabMunSEMFAZ.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				// Both the lot and RPS Id attributes come from the certificate name, not from lote
				// or _input.
				_Id = "Id=\"" + nomeCertificado.Trim() + "\"";
				idRps = "Id=\"" + nomeCertificado.Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				RPSAssinado = xmlRps;
				return 5300;
			}
			if (TabMuneReceita.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				_Id = "Id=\"Lote" + lote.Trim() + "\"";
				idRps = "Id=\"RPS" + _input.Substring(0, 15).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				RPSAssinado = Assinar(xmlRps, "InfDeclaracaoPrestacaoServico", "Id", nomeCertificado, out argRetorno, out msgResultado);
				return argRetorno;
			}
			if (TabMunWebISS_v2.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				_Id = "Id=\"Lote" + lote.Trim() + "\"";
				idRps = "Id=\"RPS" + _input.Substring(0, 15).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				RPSAssinado = Assinar(xmlRps, "InfDeclaracaoPrestacaoServico", "Id", nomeCertificado, out argRetorno, out msgResultado);
				return argRetorno;
			}
			if (TabMunTiplan_v2.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				_Id = "Id=\"Lote" + lote.Trim() + "\"";
				idRps = "Id=\"RPS" + _input.Substring(0, 15).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				RPSAssinado = Assinar(xmlRps, "InfDeclaracaoPrestacaoServico", "Id", nomeCertificado, out argRetorno, out msgResultado);
				return argRetorno;
			}
			if (TabMunAVMB.IndexOf(cMunicipio) > 0)
			{
				_namespaces = "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
				_Id = "Id=\"Lote" + lote.Trim() + "\"";
				idRps = "Id=\"RPS" + _input.Substring(0, 15).Trim() + "\"";
				xmlRps = criaRPSv2(_input, _namespaces, idRps, cMunicipio);
				// The password is put into the empty Token element before signing, so it lies
				// inside the signed content; with any other phrase the element stays as criaRPSv2
				// built it.
				if (_fraseSecreta == "AVMBG")
				{
					xmlRps = xmlRps.Replace("</CpfCnpj><Token></Prestador>", "</CpfCnpj><Token>" + _senha + "</Token></Prestador>");
				}
				RPSAssinado = Assinar(xmlRps, "InfDeclaracaoPrestacaoServico", "Id", nomeCertificado, out argRetorno, out msgResultado);
				return argRetorno;
			}
			// No table matched, so every out value is reset to empty and M5810 is formatted with
			// the municipality code.
			_namespaces = "";
			_Id = "";
			idRps = "";
			xmlRps = "";
			RPSAssinado = "";
			msgResultado = string.Format(M5810, cMunicipio);
			return 5810;
		}
	}
}
