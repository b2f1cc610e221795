/*
 * Looks up X.509 certificates in Windows certificate stores and reads text out of a certificate's
 * extensions. The store lookups open a store read-only, search it by subject name or thumbprint,
 * and close it before the result is checked. When a search matches several certificates, the
 * subject-name methods keep only exact simple-name matches and demand exactly one. The hash
 * helpers turn a byte array into a string of formatted digest bytes. The three extension readers
 * walk the extensions and pick the first one whose OID matches. They cut a value out of its
 * formatted text by marker position, and any failure is rethrown as EvbeRen.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using QuaneVia;
using Support;

namespace CriptografiaSW {
    /// <summary>
    /// Stateless; every member is static and opens its own store, so calls can come in any order.
    /// </summary>
    public class CspSW {
        public CspSW() { }
        /// <summary>
        /// Finds one certificate by subject name and returns its encoded public part. A lookup with
        /// no match, or with several matches that do not narrow to one, throws a plain Exception
        /// whose message comes from ResourceLoader.
        /// </summary>
        public static byte[] GetCertificate(StoreName storeName, StoreLocation storeLoc, Object objSubjectName) {
            X509Store store = new X509Store(storeName, storeLoc);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection coll = new X509Certificate2Collection();
            // Passing false for validOnly means expired or untrusted certificates are returned as
            // well. Matching by subject name can hit several certificates whose names merely
            // contain the search value.
            coll = store.Certificates.Find(X509FindType.FindBySubjectName, objSubjectName, false);
            store.Close();
            if (coll.Count == 0) {
                throw new Exception(ResourceLoader.pc(9991));
            }
            // Narrowing runs only when more than one certificate matched. A single substring match
            // is returned as is, even if its name is not an exact match.
            if (coll.Count > 1) {
                X509Certificate2Collection aux = new X509Certificate2Collection();
                foreach (X509Certificate2 cert in coll) {
                    // GetNameInfo returns a string, and string.Equals(object) is true only when
                    // objSubjectName is a string with the same characters. The comparison is
                    // ordinal and case-sensitive, so a non-string argument filters out everything.
                    if (cert.GetNameInfo(X509NameType.SimpleName, false).Equals(objSubjectName)) {
                        aux.Add(cert);
                    }
                }
                if (aux.Count > 1) {
                    throw new Exception(ResourceLoader.pc(10151));
                }
                else if (aux.Count <= 0) {
                    throw new Exception(ResourceLoader.pc(9991));
                }
                coll = aux;
            }
            // X509ContentType.Cert exports only the certificate itself, never the private key.
            return coll[0].Export(X509ContentType.Cert);
        }

        /// <summary>
        /// Same lookup as GetCertificate, but returns the certificate object itself. Errors are
        /// raised as EvbeRen, which carries extra message parts.
        /// </summary>
        public static X509Certificate2 GetCertificate2(StoreName storeName, StoreLocation storeLoc, Object objSubjectName) {
            X509Store store = new X509Store(storeName, storeLoc);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection coll = new X509Certificate2Collection();
            coll = store.Certificates.Find(X509FindType.FindBySubjectName, objSubjectName, false);
            store.Close();
            if (coll.Count == 0) {
                // A miss and an ambiguous match reuse the same first and fourth message parts and
                // differ only in the third and fifth. The second argument is null because there is
                // no inner exception.
                throw new EvbeRen(
                    ResourceLoader.pc(10311),
                    null,
                    ResourceLoader.pc(10434),
                    ResourceLoader.pc(10535),
                    ResourceLoader.pc(10618));
            } else if (coll.Count > 1) {
                X509Certificate2Collection aux = new X509Certificate2Collection();
                foreach (X509Certificate2 cert in coll) {
                    if (cert.GetNameInfo(X509NameType.SimpleName, false).Equals(objSubjectName)) {
                        aux.Add(cert);
                    }
                }
                if (aux.Count > 1) {
                    throw new EvbeRen(
                        ResourceLoader.pc(10311),
                        null,
                        ResourceLoader.pc(10629),
                        ResourceLoader.pc(10535),
                        ResourceLoader.pc(10742));
                } else if (aux.Count <= 0) {
                    throw new EvbeRen(
                        ResourceLoader.pc(10311),
                        null,
                        ResourceLoader.pc(10434),
                        ResourceLoader.pc(10535),
                        ResourceLoader.pc(10618));
                }
                coll = aux;
            }
            return coll[0];
        }

        /// <summary>
        /// Searches by thumbprint but returns the certificate object and throws EvbeRen, like
        /// GetCertificate2.
        /// </summary>
        public static X509Certificate2 GetCertificateByThumprint2(StoreName storeName, StoreLocation storeLoc, Object objSubjectName) {
            X509Store store = new X509Store(storeName, storeLoc);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection coll = new X509Certificate2Collection();
            // Find with FindByThumbprint expects the thumbprint as a string of hex digits.
            coll = store.Certificates.Find(X509FindType.FindByThumbprint, objSubjectName, false);
            store.Close();
            if (coll.Count == 0) {
                throw new EvbeRen(
                    ResourceLoader.pc(10753),
                    null,
                    ResourceLoader.pc(10899),
                    ResourceLoader.pc(11016),
                    ResourceLoader.pc(10618));
            } else if (coll.Count > 1) {
                X509Certificate2Collection aux = new X509Certificate2Collection();
                foreach (X509Certificate2 cert in coll) {
                    // This narrowing step compares each certificate's simple name with the
                    // thumbprint value passed in, using the same exact string comparison as the
                    // subject-name lookups.
                    if (cert.GetNameInfo(X509NameType.SimpleName, false).Equals(objSubjectName)) {
                        aux.Add(cert);
                    }
                }
                if (aux.Count > 1) {
                    throw new EvbeRen(
                        ResourceLoader.pc(10753),
                        null,
                        ResourceLoader.pc(11115),
                        ResourceLoader.pc(11016),
                        ResourceLoader.pc(10742));
                } else if (aux.Count <= 0) {
                    throw new EvbeRen(
                        ResourceLoader.pc(10753),
                        null,
                        ResourceLoader.pc(10899),
                        ResourceLoader.pc(11016),
                        ResourceLoader.pc(10618));
                }
                coll = aux;
            }
            return coll[0];
        }

        /// <summary>
        /// Busca em um StoreName passada pelo método e devolve o certificado 
        /// correspondente aos parâmetros
        /// </summary>
        /// <param name="storeName">Nome da store n ser buscado</param>
        /// <param name="storeLoc">Localização da store a ser buscada</param>
        /// <param name="objSubjectName">Thumbprint do certificado</param>
        /// <returns>Retorna o certificado que corresponde ao thumbprint passado na busca</returns>
        public static byte[] GetCertificateByThumprint(StoreName storeName, StoreLocation storeLoc, Object objSubjectName) {
            X509Store store = new X509Store(storeName, storeLoc);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection coll = new X509Certificate2Collection();
            coll = store.Certificates.Find(X509FindType.FindByThumbprint, objSubjectName, false);
            store.Close();
            if (coll.Count == 0) {
                throw new Exception(ResourceLoader.pc(2640));
            }
            // Unlike the subject-name variants, several thumbprint matches are not narrowed but
            // rejected outright.
            if (coll.Count > 1) {
                throw new Exception(ResourceLoader.pc(2800));
            }
            return coll[0].Export(X509ContentType.Cert);
        }

        /// <summary>
        /// Hashes the whole input with MD5, which gives 16 bytes, and appends each byte formatted
        /// with a resource-supplied format string, in digest order.
        /// </summary>
        public static string GerarHashMD5(byte[] texto) {
            MD5 md5 = MD5.Create();
            StringBuilder strHash = new StringBuilder();
            byte[] MD5Hash = texto;
            MD5Hash = md5.ComputeHash(MD5Hash);
            foreach (byte b in MD5Hash) {
                // The digit count per byte depends entirely on that format string, so the length
                // of the result follows from it.
                strHash.Append(b.ToString(ResourceLoader.pc(11245)));
            }
            return string.Concat(strHash.ToString());
        }

        /// <summary>
        /// Same as GerarHashMD5, but with SHA-1, whose digest is 20 bytes.
        /// </summary>
        public static string GerarHashSHA1(byte[] texto) {
            SHA1 sha = SHA1.Create();
            StringBuilder strHash = new StringBuilder();
            byte[] SHA1Hash = texto;
            SHA1Hash = sha.ComputeHash(SHA1Hash);
            foreach (byte b in SHA1Hash) {
                strHash.Append(b.ToString(ResourceLoader.pc(11245)));
            }
            return string.Concat(strHash.ToString());
        }

        /// <summary>
        /// Returns the first value found in the first extension that has one of two OIDs and
        /// contains one of four markers. The markers are tested in a fixed order, and the first one
        /// present decides the branch.
        /// </summary>
        public static string GetCpfCnpjByCertificate(X509Certificate2 certificado) {
            try {
                // Extensions are visited in certificate order. An extension with a matching OID
                // but none of the markers is skipped, and the search continues.
                for (X509ExtensionEnumerator enumerator = certificado.Extensions.GetEnumerator(); enumerator.MoveNext();) {
                    X509Extension extension = enumerator.Current;
                    if (extension.Oid.Value.Equals(ResourceLoader.pc(11250)) || extension.Oid.Value.Equals(ResourceLoader.pc(11269))) {
                        // Format(true) renders the extension as multi-line readable text. The
                        // offsets below count characters of that text, not bytes of the raw
                        // extension.
                        string data = extension.Format(true);
                        if (data.Contains(ResourceLoader.pc(11286))) {
                            // Starts 5 characters past the end of the marker and takes a fixed 42
                            // characters, then strips two resource-defined patterns. Example: if
                            // the marker ends at index 100, characters 105 to 146 are taken. If
                            // fewer than 42 characters remain, Substring throws and the caller
                            // gets the wrapped EvbeRen.
                            return Regex.Replace(Regex.Replace(data.Substring(data.IndexOf(ResourceLoader.pc(11313)) + ResourceLoader.pc(11313).Length + 5, 42), ResourceLoader.pc(11342), ""), ResourceLoader.pc(5185), "");
                        } else if (string.Concat(data).Contains(ResourceLoader.pc(11347))) {
                            return Regex.Replace(Regex.Replace(data.Substring(string.Concat(data).IndexOf(ResourceLoader.pc(11347)) + ResourceLoader.pc(11347).Length + 5, 42), ResourceLoader.pc(11342), ""), ResourceLoader.pc(5185), "");
                        } else if (data.Contains(ResourceLoader.pc(11358))) {
                            // The other marker pair uses a 31-character skip and a 33-character
                            // window, so the two layouts are read with different fixed offsets.
                            return Regex.Replace(Regex.Replace(data.Substring(data.IndexOf(ResourceLoader.pc(11385)) + ResourceLoader.pc(11385).Length + 31, 33), ResourceLoader.pc(11342), ""), ResourceLoader.pc(5185), "");
                        } else if (string.Concat(data).Contains(ResourceLoader.pc(11414))) {
                            return Regex.Replace(Regex.Replace(data.Substring(string.Concat(data).IndexOf(ResourceLoader.pc(11414)) + ResourceLoader.pc(11414).Length + 31, 33), ResourceLoader.pc(11342), ""), ResourceLoader.pc(5185), "");
                        }
                    }
                }
                // Reached only when no extension yields a value, so the "not found" error is
                // separate from a parsing failure.
                throw new EvbeRen(
                    ResourceLoader.pc(11465),
                    null,
                    ResourceLoader.pc(11570),
                    ResourceLoader.pc(11900),
                    ResourceLoader.pc(11981));
            } catch (EvbeRen ex) {
                // Rethrown unchanged so the specific EvbeRen built above is not wrapped again by
                // the general handler below.
                throw ex;
            } catch (Exception ex) {
                // Any other failure, such as a Substring out of range or a bad hex token, is
                // wrapped with a generic resource message and kept as the inner exception.
                throw new EvbeRen(ResourceLoader.pc(12183), ex);
            }
        }

        /// <summary>
        /// Reads a length-prefixed run of hex bytes from the formatted extension and decodes it as
        /// UTF-8. It uses the same OID filter and error handling as GetCpfCnpjByCertificate.
        /// </summary>
        public static string GetResponsavelByCertificate(X509Certificate2 certificado) {
            try {
                for (X509ExtensionEnumerator enumerator = certificado.Extensions.GetEnumerator(); enumerator.MoveNext();) {
                    X509Extension extension = enumerator.Current;
                    if (extension.Oid.Value.Equals(ResourceLoader.pc(11250)) || extension.Oid.Value.Equals(ResourceLoader.pc(11269))) {
                        string data = extension.Format(true);
                        string strResponsavel = "";
                        if (data.Contains(ResourceLoader.pc(11358))) {
                            // The 5 characters right after the marker hold the length. Each
                            // space-separated hex token overwrites qtd, so the last one wins.
                            // Example: "01 0c" sets qtd to 1, then 12.
                            string qtdHexNomeResp = data.Substring(data.IndexOf(ResourceLoader.pc(11385)) + ResourceLoader.pc(11385).Length, 5);
                            int qtd = 0;
                            foreach (string hex in qtdHexNomeResp.Split(new char[] { ' ' })) {
                                if (!string.IsNullOrEmpty(hex)) {
                                    int value = Convert.ToInt32(hex, 16);
                                    qtd = value;
                                }
                            }
                            
                            // Reads qtd*3 characters starting past the 5 length characters, so
                            // each byte is taken as two hex digits plus a separator. With qtd 12,
                            // that is 36 characters and 12 bytes.
                            strResponsavel = data.Substring(data.IndexOf(ResourceLoader.pc(11385)) + ResourceLoader.pc(11385).Length + 5, qtd * 3);
                            MemoryStream nomeBytes = new MemoryStream();
                            foreach (string hex in strResponsavel.Split(new char[] { ' ' })) {
                                if (!string.IsNullOrEmpty(hex)) {
                                    int value = Convert.ToInt32(hex, 16);
                                    // The bytes are collected and decoded together as UTF-8, so a
                                    // multi-byte character comes out as a single char.
                                    nomeBytes.WriteByte((byte)value);
                                }
                            }

                            // With qtd 0 the read is empty and an empty string is returned, not an
                            // error.
                            return Encoding.UTF8.GetString(nomeBytes.ToArray());

                        } else if (data.Contains(ResourceLoader.pc(12266))) {
                            // Second marker layout, parsed the same way with its own marker for
                            // the length position.
                            string qtdHexNomeResp = data.Substring(data.IndexOf(ResourceLoader.pc(12293)) + ResourceLoader.pc(12293).Length, 5);
                            int qtd = 0;
                            foreach (string hex in qtdHexNomeResp.Split(new char[] { ' ' })) {
                                if (!string.IsNullOrEmpty(hex)) {
                                    int value = Convert.ToInt32(hex, 16);
                                    qtd = value;
                                }
                            }

                            // The byte run starts right after the 5 length characters, exactly as
                            // in the first branch.
                            strResponsavel = data.Substring(data.IndexOf(ResourceLoader.pc(12293)) + ResourceLoader.pc(12293).Length + 5, qtd * 3);
                            MemoryStream nomeBytes = new MemoryStream();
                            foreach (string hex in strResponsavel.Split(new char[] { ' ' })) {
                                if (!string.IsNullOrEmpty(hex)) {
                                    int value = Convert.ToInt32(hex, 16);
                                    nomeBytes.WriteByte((byte)value);
                                }
                            }

                            return Encoding.UTF8.GetString(nomeBytes.ToArray());
                        }
                    }
                }
                throw new EvbeRen(
                    ResourceLoader.pc(11465),
                    null,
                    ResourceLoader.pc(11570),
                    ResourceLoader.pc(11900),
                    ResourceLoader.pc(11981));
            } catch (EvbeRen ex) {
                throw ex;
            } catch (Exception ex) {
                throw new EvbeRen(ResourceLoader.pc(12183), ex);
            }
        }

        /// <summary>
        /// Returns the text between a start marker and the next end marker in the first matching
        /// extension that contains the start marker.
        /// </summary>
        public static string GetEmailByCertificate(X509Certificate2 certificado) {
            try {
                for (X509ExtensionEnumerator enumerator = certificado.Extensions.GetEnumerator(); enumerator.MoveNext();) {
                    X509Extension extension = enumerator.Current;
                    if (extension.Oid.Value.Equals(ResourceLoader.pc(11250)) || extension.Oid.Value.Equals(ResourceLoader.pc(11269))) {
                        string data = extension.Format(true);
                        if (data.Contains(ResourceLoader.pc(12322))) {
                            // inicio points just past the start marker. The end marker is searched
                            // from there, so an earlier end marker is never used.
                            int inicio = data.IndexOf(ResourceLoader.pc(12322)) + ResourceLoader.pc(12322).Length;
                            // If the end marker is missing after inicio, IndexOf returns -1 and
                            // the length becomes negative. Substring then throws, and the error is
                            // reported as an EvbeRen.
                            return data.Substring(inicio, data.IndexOf(ResourceLoader.pc(12347), inicio) - inicio);
                        }
                    }
                }
                throw new EvbeRen(
                    ResourceLoader.pc(11465),
                    null,
                    ResourceLoader.pc(11570),
                    ResourceLoader.pc(11900),
                    ResourceLoader.pc(11981));
            } catch (EvbeRen ex) {
                throw ex;
            } catch (Exception ex) {
                throw new EvbeRen(ResourceLoader.pc(12183), ex);
            }
        }

    }
}
