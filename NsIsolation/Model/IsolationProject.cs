/*
 * Wraps a stored project for the isolation module, adding a BuildingTree view over its building
 * and the operations that attach measurements to building elements or remove them from documents.
 * SetMeasurements clears the selected element and then routes each measurement by the element's
 * type. For equipment, GetMisuraImpiantoIndex picks which slot of the equipment's Misure list
 * receives it. RemoveMeasurements strips sections from the project's documents and saves the
 * project and the time-series changes through one session. GetTreeElement maps a model element to
 * its matching node in the tree.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagnostics;

namespace MiriLia.NsModules.NsIsolation.Model
{
    public class IsolationProject : NsProject
    {
        /// <summary>
        /// Takes over the identifying and content members of the given project. The tree is built
        /// only when a building exists, so otherwise BuildingTree stays null.
        /// </summary>
        public IsolationProject(NsProject project)
        {
            this.Id = project.Id;
            this.Name = project.Name;
            this.Module = project.Module;
            this.Descrizione = project.Descrizione;
            this.NsDocs = project.NsDocs;
            this.Reports = project.Reports;
            this.Status = project.Status;
            this.Building = project.Building;
            this.Config = project.Config;
            this.DataCreazione = project.DataCreazione;
            this.DataUltimaModifica = project.DataUltimaModifica;

            if (project.Building != null)
            {
                _buildingTree = new BuildingTree(project.Building);
            }

            this.TempId = project.TempId;

            this.Sorgenti = project.Sorgenti;
        }

        private BuildingTree _buildingTree;
        /// <summary>
        /// Only the setter raises change notification; the constructor writes the backing field
        /// directly.
        /// </summary>
        public BuildingTree BuildingTree
        {
            get
            {

                return _buildingTree;
            }
            set
            {
                _buildingTree = value;
                OnPropertyChanged(nameof(IsolationProject.BuildingTree));
            }
        }
        [JsonIgnore]
        public string Display { get { return Name; } }

        /// <summary>
        /// Gives null when there is no building, no element with that id, or an element that is not
        /// a MisurePosizione.
        /// </summary>
        public SourcePosition? GetPositionByMisuraId(string misuraId)
        {
            return (Building?.GetElementById(misuraId) as MisurePosizione)?.Position;
        }

        /// <summary>
        /// Clearing runs before adding, so source and measurement positions end up holding only the
        /// selected measurements. Status becomes Modified even if either step logged an exception,
        /// since both catch their own errors.
        /// </summary>
        public void SetMeasurements(IEnumerable<NsMisuraViewWithType>? selectedMeasurements, IBuildingElement? selectedElement)
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                ClearMeasurements(selectedElement);
                AddMeasurements(selectedMeasurements, selectedElement);
                this.Status = ModifyStatus.Modified;
            }
            catch (Exception e)
            {
                BaseLogged.log.Error(e);
            }
            BaseLogged.log.Debug("End");
        }

        private void ClearMeasurements(IBuildingElement? selectedElement)
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                // Only these two element types are cleared; partitions, equipment and
                // MisureImpianto keep what they already hold and are appended to.
                if (selectedElement is SourcePosition sp)
                {
                    sp.ClearMisure();
                }
                else if (selectedElement is MisurePosizione mp)
                {
                    mp.ClearMisure();
                }
            }
            catch (Exception e)
            {
                BaseLogged.log.Error(e);
            }
            BaseLogged.log.Debug("End");
        }

        private void AddMeasurements(IEnumerable<NsMisuraViewWithType>? selectedMeasurements, IBuildingElement? selectedElement)
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                if (selectedMeasurements != null && selectedMeasurements.Count() > 0)
                {
                    foreach (var m in selectedMeasurements)
                    {
                        // Spectral measurements are routed by the type of the selected element;
                        // partitions also receive the source position chosen for the measurement.
                        if (m.Misura?.Metadata is OctaveMeasureDoc misura)
                        {
                            if (selectedElement is SourcePosition sp)
                            {
                                sp.AddMeasure(misura, m.MeasureType);
                            }
                            else if (selectedElement is MisurePosizione mp)
                            {
                                
                                mp.AddMeasure(misura, m.MeasureType);
                            }
                            else if (selectedElement is BuildingPartition bp)
                            {
                                
                                bp.AddMeasure(misura, m.MeasureType, m.SourcePosition);
                            }
                            else if (selectedElement is MisureImpianto misureImpianto)
                            {
                                misureImpianto.AddMeasure(misura);
                            }
                            else if (selectedElement is BuildingEquipment be)
                            {
                                // A negative slot means the measurement does not fit the equipment
                                // and is skipped.
                                var index = GetMisuraImpiantoIndex(m, misura);
                                if (index >= 0)
                                {
                                    be.Misure[index].AddMeasure(misura);
                                }
                            }
                        }
                        else if (m.Misura != null)
                        {
                            var metamisura = m.Misura.Metadata;
                            // Non-spectral measurements go only to a MisureImpianto directly or to
                            // slot 0 of an equipment's Misure.
                            if ((m.Misura?.Document?.MeasureTypeForEquipment & TypeForEquipment.Immissione) != 0)
                            {
                                if (selectedElement is MisureImpianto misureImpianto)
                                {
                                    misureImpianto.AddMeasure(metamisura);
                                }
                                else if (selectedElement is BuildingEquipment be)
                                {
                                    be.Misure[0].AddMeasure(metamisura);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                BaseLogged.log.Error(e);
            }
            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Slot rules: immission-only gives 1; emission-only gives 2 when the spectrum can be a
        /// reverberation compatible with the building, else -1 (skip). When both flags are set,
        /// background noise gives the background slot, and a reverberation-capable spectrum gives 1 only if its band
        /// type differs from the building's equipment spectrum type, else 2.
        /// </summary>
        private int GetMisuraImpiantoIndex(NsMisuraViewWithType m, OctaveMeasureDoc omd)
        {
            // Stays 1 when the document or the building is missing.
            int result = 1;
            var doc = m.Misura.Document;
            if (doc != null && Building != null)
            {
                // Emissione is tested first, so a document carrying both flags passes through here
                // and gets -1 or 2 before the combined check below can override it.
                if ((doc.MeasureTypeForEquipment & TypeForEquipment.Emissione) != 0)
                {
                    result = -1;
                    if (omd.CouldBeReverberation && Building.IsCompatibleSpectreForReverberation(omd))
                    {
                        result = 2;
                    }
                }
                else if ((doc.MeasureTypeForEquipment & TypeForEquipment.Immissione) != 0)
                {
                    result = 1;
                }

                // With both flags set, a spectrum that is neither background noise nor
                // CouldBeReverberation keeps the value from the Emissione branch. Example: a
                // third-octave, reverberation-capable spectrum gives 1 on a building whose
                // equipment spectrum is Octave, and 2 on a third-octave building.
                if (doc.MeasureTypeForEquipment == (TypeForEquipment.Emissione | TypeForEquipment.Immissione))
                {
                    if (m.MeasureType == MeasureType.Misura_di_rumore_di_fondo)
                    {
                        result = (int)MisuraTipoEnum.Fondo;
                    }
                    else if (omd.CouldBeReverberation)
                    {
                        if (omd.Third)
                        {
                            result = Building.EquipmentSpectreType == SpectreType.Octave ? 1 : 2;
                        }
                        else
                        {
                            result = Building.EquipmentSpectreType == SpectreType.Third_Octave ? 1 : 2;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each pair names a document and the section to remove from it. A document leaves NsDocs
        /// only when RemoveMeasurmentsFromSection returns true for it.
        /// </summary>
        internal void RemoveMeasurements(IEnumerable<(NsDocument, NamedSection)> selectedMeasurments)
        {
            BaseLogged.log.Debug("Begin");
            Raven.Client.Documents.Session.IDocumentSession? session = null;
            try
            {
                if (selectedMeasurments != null && selectedMeasurments.Count() > 0)
                {
                    // One session serves every removal and the project save, so all of them go
                    // through a single SaveChanges; finally closes it even on failure.
                    session = TimeSerie.OpenSession();
                    var docs = new List<NsDocument>();
                    foreach (var t in selectedMeasurments)
                    {
                        var doc = t.Item1;
                        var section = t.Item2;
                        var nsDoc = NsDocs.FirstOrDefault((d) => d.Id == doc.Id);
                        if (nsDoc != null && nsDoc.RemoveMeasurmentsFromSection(section, session))
                        {
                            docs.Add(nsDoc);
                        }
                    }
                    // Removal from NsDocs waits until all pairs are handled, so a later pair
                    // naming the same document still finds it by Id.
                    foreach (var doc in docs)
                    {
                        NsDocs.Remove(doc);
                    }
                    // Project is saved before SaveChanges so both writes are committed together;
                    // the status is reset only once they are.
                    TimeSerie.SaveProject(GetDbProject(), true, session);
                    TimeSerie.SaveChanges(session);
                    Status = ModifyStatus.None;
                }
            }
            catch (Exception e)
            {
                // When anything throws, Status keeps its previous value.
                BaseLogged.log.Error(e);
            }
            finally
            {
                if (session != null)
                    TimeSerie.CloseSession(session);
            }
            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Apartments are matched to their tree node by Id. Any other element is searched for
        /// inside each apartment node in order, and the first match wins; the result is null when
        /// there is no tree or nothing matches.
        /// </summary>
        internal object? GetTreeElement(object? selectedElement)
        {
            object? result = null;
            if (BuildingTree != null)
            {
                if (selectedElement is Apartment apartment)
                {
                    result = BuildingTree.Apartments.FirstOrDefault((at) => at.Internal.Id == apartment.Id);
                }
                else if (selectedElement is ApartmentTree apartmentTree)
                {
                    result = BuildingTree.Apartments.FirstOrDefault((at) => at.Internal.Id == apartmentTree.Internal.Id);
                }
                else
                {
                    foreach (var at in BuildingTree.Apartments)
                    {
                        result = at.GetTreeElement(selectedElement);
                        if (result != null) break;
                    }
                }
            }

            return result;
        }
    }
}
