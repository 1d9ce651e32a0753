/*
 * Loads remediation instructions from a JSON resource and post-processes them for display.
 * Deserialization fills each instruction's RawItems. PostProcessInstructions then numbers those
 * steps from 1 and turns each one into either a RemediationStep or a RemediationLink in Items.
 * Text fields hold localization keys from the JSON and resolve them through LocalizationResources
 * each time they are read. FindByEntity picks an instruction by its parsed entity.
 */
using LanteLorLibrary.Remediation.RemediationEntities;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace LanteLor.Models
{
    [DataContract]
    public class RemediationResources
    {
        [DataMember(Name = "remediationInstructions")]
        public List<RemediationInstructions> Instructions { get; set; }

        public static RemediationResources LoadFromResource(Uri resource, IFileService fileService, ISerializeService serializeService)
        {
            return LoadFromBytes(fileService.LoadResourceFromApplication(resource), serializeService);
        }

        public static RemediationResources LoadFromBytes(byte[] jsonBytes, ISerializeService serializeService)
        {
            // Deserialization comes first because post-processing reads the RawItems it fills.
            // Items is not part of the contract and exists only after this step.
            return PostProcessInstructions(serializeService.ReadObjectFromBytes<RemediationResources>(jsonBytes));
        }

        private static RemediationResources PostProcessInstructions(RemediationResources resources)
        {
            resources.Instructions.ForEach(instruction =>
            {
                // Update all indexes
                for (int i = 0; i < instruction.RawItems.Count; i++)
                {
                    // Numbering is 1-based and follows file order: three steps get 1, 2 and 3.
                    instruction.RawItems[i].Index = i + 1;
                }

                instruction.Items = instruction
                    .RawItems
                    .Select(i =>
                    {
                        IRemediationStep step = null;
                        // A step with a non-empty link becomes a RemediationLink whose Text is
                        // that link value, and its text and image are dropped. Any other step
                        // keeps its text and image.
                        if (string.IsNullOrEmpty(i.Link))
                        {
                            step = new RemediationStep() { Text = i.Text, Image = i.Image, Index = i.Index };
                        }
                        else
                        {
                            step = new RemediationLink() { Text = i.Link, Index = i.Index };
                        }

                        return step;
                    })
                    .ToList();
            });
            return resources;
        }

        /// <summary>
        /// Returns the first instruction for the entity, or null when none matches or no
        /// instructions were loaded.
        /// </summary>
        public RemediationInstructions FindByEntity(RemediationEntity entity)
        {
            return Instructions?
                    .Where(x => x.Entity == entity)
                    .FirstOrDefault();
        }
    }

    [DataContract]
    public class RemediationInstructions
    {
        /// <summary>
        /// Setting this parses the JSON entity name into Entity, and the getter rebuilds the string
        /// from Entity, so only the parsed value is kept.
        /// </summary>
        [DataMember(Name = "entity")]
        public string EntityString
        {
            get { return RemediationEntities.EntityToString(Entity); }
            set { Entity = RemediationEntities.EntityFromString(value); }
        }

        /// <summary>
        /// Not a data member itself; it is filled only through EntityString.
        /// </summary>
        public RemediationEntity Entity { get; set; }

        [DataMember(Name = "title")]
        public string Title
        {
            // The stored value is a localization key, and ResourceManager.GetString returns null
            // when that key is not found.
            get { return LanteLor.Resources.LocalizationResources.ResourceManager.GetString(title); }
            set { title = value; }
        }

        [DataMember(Name = "description")]
        public string Description
        {
            get
            {
                return LanteLor.Resources.LocalizationResources.ResourceManager.GetString(description);
            }
            set { description = value; }
        }

        [DataMember(Name = "navText")]
        public string NavText
        {
            get
            {
                return LanteLor.Resources.LocalizationResources.ResourceManager.GetString(navText);
            }
            set { navText = value; }
        }

        [DataMember(Name = "helpText")]
        public string HelpText
        {
            get
            {
                return LanteLor.Resources.LocalizationResources.ResourceManager.GetString(helpText);
            }
            set { helpText = value; }
        }

        /// <summary>
        /// Raw deserialized steps; Items holds their post-processed form.
        /// </summary>
        [DataMember(Name = "items")]
        public List<RawRemediationStep> RawItems { get; set; }

        public List<IRemediationStep> Items { get; set; }

        private string navText;
        private string helpText;
        private string title;
        private string description;

    }

    [DataContract]
    public class RawRemediationStep : IRemediationStep
    {
        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "image")]
        public string Image { get; set; }

        [DataMember(Name = "link")]
        public string Link { get; set; }

        /// <summary>
        /// Excluded from the JSON and assigned during post-processing.
        /// </summary>
        [IgnoreDataMember]
        public int Index { get ; set; }
    }

    public class RemediationLink : IRemediationStep
    {
        public string Text
        {
            // Resolved on every read through ResourceManager, so the text follows the current UI
            // culture.
            get { return LanteLor.Resources.LocalizationResources.ResourceManager.GetString(text); }
            set { text = value;  }
        }

        public int Index { get; set; }

        private string text;
    }

    public class RemediationStep : IRemediationStep
    {
        public string Text
        {
            // Uses the same per-read key lookup as RemediationLink.Text; Image is kept exactly as
            // given.
            get { return LanteLor.Resources.LocalizationResources.ResourceManager.GetString(text); }
            set { text = value;  }
        }

        public string Image { get; set; }

        public int Index { get; set; }

        private string text;
    }
}
