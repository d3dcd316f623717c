/*
 * Runs an import of a Subiekt EPP file as a chain of prompts. CreateReader10 checks the licence
 * and asks for a file, ImportFromNamedStream checks the extension, opens a session and asks for
 * SubiektImportParams, and that prompt's callback stores them and calls ImportWithParams. Session
 * and Params live on the instance, so ImportWithParams depends on both earlier steps having run.
 */
using System;
using Soneta.Business;
using Soneta.Business.ImpExp;
using Soneta.Business.UI;
using Soneta.Towary;
using PriveTec.ImportSubiekt._licence;
using Soneta.Config;

namespace PriveTec.ImportSubiekt._dodatek._impPage;

public class FileImportFilterIS : ImportFilter, ISessionable
		{
			public Session Session { get; private set; }
			public SubiektImportParams Params { get; private set; }
			public Log log;

			public override object CreateReader10()
			{
				log = new Log("Szczegóły Import Subiekt");
				// The licence is checked before the file prompt is returned, so it happens before
				// any file is chosen.
				LicenceAddons.CheckLicence(Login);
				// The chosen file's stream is handed to ImportFromNamedStream.
				return QueryContextInformation.Create<NamedStream>(ImportFromNamedStream);
			}

			private object ImportFromNamedStream(NamedStream namedStream)
			{
            // sprawdzamy że to plik EPP
            if ((namedStream.FileName.EndsWith(".epp")) || (namedStream.FileName.EndsWith(".EPP")))
            {
                // A session is opened only for accepted files and is later passed to the import.
                Session = Login.CreateSession(false, false, "Import Subiekt");

                // This callback runs only after the user confirms the options, so Params is set
                // before ImportWithParams reads it.
                QueryContextInformation queryContextInformation = QueryContextInformation.Create<SubiektImportParams>(p =>
                {
                    Params = p;
                    return ImportWithParams(namedStream);
                });
                // Ties the options prompt to the session opened above.
                queryContextInformation.Context = Context.Empty.Clone(Session);
                queryContextInformation.Caption = "Import Subiekt";

                return queryContextInformation;

            }

            // jesli nie epp to komunikat
            else
                {
                    // Names such as data.Epp end up here, since only the exact .epp and .EPP
                    // endings are accepted.
                    MessageBoxInformation messageBoxInformation = new MessageBoxInformation(null)
                    {
                        Caption = "Import Subiekt - enova365",
                        Text = $"To nie jest plik importu subiekta (musi mieć rozszerzenie *.epp).",
                        Type = MessageBoxInformationType.Error
                    };

                    return messageBoxInformation;
                }

            }

            public object ImportWithParams(NamedStream namedStream)
            {
				// When SprawdzCheck finds no import option chosen, a warning is returned and
				// nothing is logged.
				bool shouldImport = ImportSubiektCodeIS.SprawdzCheck(Params);

                if (shouldImport)
                {
                    // A fresh log replaces the one made in CreateReader10, so each run starts in a
                    // new log.
                    log = new Log("Szczegóły Import Subiekt");
                    log.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " ==> ROZPOCZĘCIE IMPORTU");
                    log.WriteLine("=========================================================");
                    // The boolean only selects the success or error message; details go to the log
                    // passed in.
                    bool result = ImportSubiektCodeIS.ImportujSubiektPlik(Params, log, Session, namedStream);
                    log.WriteLine("=========================================================");
                    log.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " ==> ZAKOŃCZONO IMPORT");
                    if (result)
                    {
                        return new MessageBoxInformation(null)
                        {
                            Caption = "Import Subiekt - enova365",
                            Text = "Import danych zakończony pomyślnie - szczegóły w logu.",
                            Type = MessageBoxInformationType.Information
                        };
                    }
                    else
                    {
                        return new MessageBoxInformation(null)
                        {
                            Caption = "Import Subiekt - enova365",
                            Text = "Podczas importu wystąpiły błędy - szczegóły w logu.",
                            Type = MessageBoxInformationType.Error
                        };
                    }
                }
                
                
                else
                {
                    MessageBoxInformation messageBoxInformation = new MessageBoxInformation(null)
                    {
                        Caption = "Import Subiekt - enova365",
                        Text = $"Nie zaznaczono żadnej opcji importu.",
                        Type = MessageBoxInformationType.Warning
                    };

                    return messageBoxInformation;
                }


            }
		}
