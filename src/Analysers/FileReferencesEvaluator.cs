/*
 * Collects the external files (textures, models and sounds) that parsed game data points at, as
 * FileReference values that each carry a name, a kind and a usage string saying where the name was
 * found. There are three lazy iterator methods, one per input: a surface effects model, a chunked
 * objects database, and a W3D file taken from a mix archive. Each method walks its input in a
 * fixed order of groups and yields references as it finds them. Nothing runs until the sequence is
 * enumerated, and a caller can stop early. No state is shared between the methods or between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using IxriNo.W3D.Chunks;
using IxriNo.W3D.Chunks.W3D;
using IxriNo.W3D.Chunks.DDB;
using IxriNo.W3D.Mix;
using IxriNo.W3D.SurfaceEffects;
using IxriNo.Utilities;

namespace IxriNo.W3DEx.Analysers
{
    public static class FileReferencesEvaluator
    {
        /// <summary>
        /// Yields every decal texture first, then every emitter model, taken from all hitters of
        /// all surface types.
        /// </summary>
        public static IEnumerable<FileReference> EvaluateSurfaceEffectsReferences(SurfaceEffectsModel surfaceEffects)
        {
            // A null model gives an empty sequence instead of an exception.
            if (surfaceEffects == null)
                yield break;

            // Names are deduplicated across the whole model, ignoring case, so "Scorch.tga" and
            // "scorch.TGA" in two different hitters yield one reference.
            foreach (var decal in surfaceEffects.SurfaceTypes.SelectMany(s => s.Hitters).SelectMany(h => h.Decals).Distinct(StringComparer.OrdinalIgnoreCase))
                yield return new FileReference(decal, FileReferenceType.Texture, "surfaceeffects:decals");

            // Emitters are deduplicated apart from decals, so a name found in both lists yields
            // twice, once for each kind.
            foreach (var emitter in surfaceEffects.SurfaceTypes.SelectMany(s => s.Hitters).SelectMany(h => h.Emitters).Distinct(StringComparer.OrdinalIgnoreCase))
                yield return new FileReference(emitter, FileReferenceType.Model, "surfaceeffects:emitters");
        }

        /// <summary>
        /// Reads the definition groups in this order: weapons, ammo, explosions, audible sounds,
        /// soldiers. Nothing is deduplicated, so a file used by several definitions yields once per
        /// use. Every name is cut to its file name, so "models/w_gun.w3d" becomes "w_gun.w3d".
        /// </summary>
        internal static IEnumerable<FileReference> EvaluateObjectsDatabaseReferences(ChunkedFile<SubSystemFactory> objectsDatabase)
        {
            // A null database and a database with no DefinitionSubSystem child both end in an
            // empty sequence. When several such children exist, only the first is read.
            var definitionSubSystem = objectsDatabase?.Children.OfType<DefinitionSubSystem>().FirstOrDefault();

            if (definitionSubSystem == null)
                yield break;

            foreach (var weaponDefinitionChunk in definitionSubSystem.Weapons)
            {
                // All references from this weapon share one usage string, for example "weapon:"
                // followed by the definition name.
                var usageString = "weapon:" + weaponDefinitionChunk.DefinitionName;

                // Only the first WeaponVariablesChunk child is read.
                var variablesChunk = weaponDefinitionChunk.PersistedData.Children.OfType<WeaponVariablesChunk>().FirstOrDefault();
                if (variablesChunk != null)
                {
                    // If the micro chunk with this id is not a StringMicroChunk, the as cast gives
                    // null and nothing is yielded. An empty string is skipped the same way.
                    var projectileModelName = (variablesChunk.FindMicroChunk(0x02) as StringMicroChunk)?.Value;
                    if (!string.IsNullOrEmpty(projectileModelName))
                    {
                        yield return new FileReference(Path.GetFileName(projectileModelName), FileReferenceType.Model, usageString);
                    }

                    var laserModelName = (variablesChunk.FindMicroChunk(0x05) as StringMicroChunk)?.Value;
                    if (!string.IsNullOrEmpty(laserModelName))
                    {
                        yield return new FileReference(Path.GetFileName(laserModelName), FileReferenceType.Model, usageString);
                    }

                    var exhaustTexture = (variablesChunk.FindMicroChunk(0x22) as StringMicroChunk)?.Value;
                    if (!string.IsNullOrEmpty(exhaustTexture))
                    {
                        yield return new FileReference(Path.GetFileName(exhaustTexture), FileReferenceType.Texture, usageString);
                    }

                    var trailTexture = (variablesChunk.FindMicroChunk(0x27) as StringMicroChunk)?.Value;
                    if (!string.IsNullOrEmpty(trailTexture))
                    {
                        yield return new FileReference(Path.GetFileName(trailTexture), FileReferenceType.Texture, usageString);
                    }
                }
                // The second variables chunk is read independently of the first, so its exhaust
                // texture can repeat one already yielded for the same weapon.
                var variables2Chunk = weaponDefinitionChunk.PersistedData.Children.OfType<WeaponVariables2Chunk>().FirstOrDefault();
                if (variables2Chunk != null)
                {
                    var exhaustTexture = (variables2Chunk.FindMicroChunk(0x2D) as StringMicroChunk)?.Value;
                    if (!string.IsNullOrEmpty(exhaustTexture))
                    {
                        yield return new FileReference(Path.GetFileName(exhaustTexture), FileReferenceType.Texture, usageString);
                    }
                }
            }

            foreach (var ammoDefinitionChunk in definitionSubSystem.AmmoDefinitions)
            {
                // An ammo definition with no Variables chunk contributes nothing. Its usage string
                // is only built once Variables is known to exist.
                var variablesChunk = ammoDefinitionChunk.Variables;

                if (variablesChunk != null)
                {
                    var usageString = "ammo:" + ammoDefinitionChunk.DefinitionName;

                    // The generic lookup replaces the as cast used for weapons. An empty or
                    // missing value is skipped.
                    var hitModelName = variablesChunk.FindMicroChunk<StringMicroChunk>(0x02)?.Value;
                    if (!string.IsNullOrEmpty(hitModelName))
                    {
                        yield return new FileReference(Path.GetFileName(hitModelName), FileReferenceType.Model, usageString);
                    }

                    var fireFlareModelName = variablesChunk.FindMicroChunk<StringMicroChunk>(0x0C)?.Value;
                    if (!string.IsNullOrEmpty(fireFlareModelName))
                    {
                        yield return new FileReference(Path.GetFileName(fireFlareModelName), FileReferenceType.Model, usageString);
                    }

                    var pflareModelName = variablesChunk.FindMicroChunk<StringMicroChunk>(0x1D)?.Value;
                    if (!string.IsNullOrEmpty(pflareModelName))
                    {
                        yield return new FileReference(Path.GetFileName(pflareModelName), FileReferenceType.Model, usageString);
                    }

                    var trailTexture = variablesChunk.FindMicroChunk<StringMicroChunk>(0x35)?.Value;
                    if (!string.IsNullOrEmpty(trailTexture))
                    {
                        yield return new FileReference(Path.GetFileName(trailTexture), FileReferenceType.Texture, usageString);
                    }

                    var exhaustTexture = variablesChunk.FindMicroChunk<StringMicroChunk>(0x3B)?.Value;
                    if (!string.IsNullOrEmpty(exhaustTexture))
                    {
                        yield return new FileReference(Path.GetFileName(exhaustTexture), FileReferenceType.Texture, usageString);
                    }
                }
            }

            foreach (var explosionDefinitionChunk in definitionSubSystem.ExplosionDefinitions)
            {
                // Only one debris texture is taken per explosion definition.
                var variablesChunk = explosionDefinitionChunk.Variables;

                if (variablesChunk != null)
                {
                    var usageString = "explosion:" + explosionDefinitionChunk.DefinitionName;

                    var debrisTexture = variablesChunk.FindMicroChunk<StringMicroChunk>(0x07)?.Value;
                    if (!string.IsNullOrEmpty(debrisTexture))
                    {
                        yield return new FileReference(Path.GetFileName(debrisTexture), FileReferenceType.Texture, usageString);
                    }
                }
            }

            foreach (var audibleSoundDefinitionChunk in definitionSubSystem.AudibleSounds)
            {
                // Scans the micro chunk list directly for the first string micro chunk whose Id is
                // 0x0B. Any later ones with the same id are ignored.
                var filename = audibleSoundDefinitionChunk.Variables.MicroChunks.OfType<StringMicroChunk>().FirstOrDefault(mc => mc.Id == 0x0B)?.Value;

                if (!string.IsNullOrEmpty(filename))
                {
                    // This is the only group in the database that yields the Sound kind.
                    yield return new FileReference(Path.GetFileName(filename), FileReferenceType.Sound, "sound:" + audibleSoundDefinitionChunk.DefinitionName);
                }
            }

            foreach (var soldierDefinition in definitionSubSystem.SoldierDefinitions)
            {
                var variablesChunk = soldierDefinition.Variables;
                if (variablesChunk != null)
                {
                    // The usage prefix is used as written. Callers that match on it see exactly
                    // this text.
                    var usageString = "solider:" + soldierDefinition.DefinitionName;

                    var modelName = variablesChunk.FindMicroChunk<StringMicroChunk>(0x0A)?.Value;
                    if (!string.IsNullOrEmpty(modelName))
                    {
                        yield return new FileReference(Path.GetFileName(modelName), FileReferenceType.Model, usageString);
                    }

                    // The dead skin texture sits in the nested damagable definition. Both that
                    // definition and its Variables may be null, and either one skips the lookup.
                    var damagableGameObjectDefinitionChunk = soldierDefinition.DamagableGameObjectDefinition;
                    if (damagableGameObjectDefinitionChunk != null)
                    {
                        var deadSkinName = damagableGameObjectDefinitionChunk.Variables?.FindMicroChunk<StringMicroChunk>(0x02)?.Value;
                        if (!string.IsNullOrEmpty(deadSkinName))
                        {
                            yield return new FileReference(Path.GetFileName(deadSkinName), FileReferenceType.Texture, usageString);
                        }
                    }

                    var physicalGameObjectDefinitionChunk = soldierDefinition.PhysicalGameObjectDefinition;
                    if (physicalGameObjectDefinitionChunk != null)
                    {
                        // The physics definition name is reported as a Model reference under the
                        // soldier's usage string.
                        var physicsDefinitionName = physicalGameObjectDefinitionChunk.Variables?.FindMicroChunk<StringMicroChunk>(0x11)?.Value;
                        if (!string.IsNullOrEmpty(physicsDefinitionName))
                        {
                            yield return new FileReference(Path.GetFileName(physicsDefinitionName), FileReferenceType.Model, usageString);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields mesh textures, emitter textures, sound render object files and aggregate model
        /// names, in that order. Each group is deduplicated on its own, ignoring case, so one
        /// texture used by a mesh and by an emitter appears twice.
        /// </summary>
        public static IEnumerable<FileReference> EvaluateW3dModelReferences(MixArchive archive, ChunkedFile<W3DChunkFactory> w3dFile)
        {
            // This is an iterator method, so the exception is raised when enumeration starts, not
            // when the method is called.
            if (w3dFile == null)
                throw new ArgumentNullException(nameof(w3dFile));

            // Each usage string is built once, on the first reference of its group, for example
            // "maps.mix:tank.w3d:mesh". If no reference is yielded, archive is never read.
            var meshUsageString = new Lazy<string>(() => archive.Filename + ":" + w3dFile.Filename + ":mesh");
            // All texture names of all mesh chunks are pooled before duplicates are removed.
            foreach (var textureName in w3dFile.Children.OfType<MeshChunk>().SelectMany(m => m.TextureNames).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                yield return new FileReference(textureName, FileReferenceType.Texture, meshUsageString.Value);
            }

            var emitterUsageString = new Lazy<string>(() => archive.Filename + ":" + w3dFile.Filename + ":emitter");
            // Each emitter contributes exactly one texture name.
            foreach (var emitterTextureName in w3dFile.Children.OfType<EmitterChunk>().Select(e => e.Texture).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                yield return new FileReference(emitterTextureName, FileReferenceType.Texture, emitterUsageString.Value);
            }

            var soundRenderObjUsageString = new Lazy<string>(() => archive.Filename + ":" + w3dFile.Filename + ":soundrenderobj");
            // Sound render objects with a null filename are dropped before deduplication.
            foreach (var soundRenderObjFilename in w3dFile.Children.OfType<SoundRenderObjChunk>().Select(e => e.Filename).Where(f => f != null).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                yield return new FileReference(soundRenderObjFilename, FileReferenceType.Sound, soundRenderObjUsageString.Value);
            }

            var aggregateUsageString = new Lazy<string>(() => archive.Filename + ":" + w3dFile.Filename + ":aggregate");
            // Each aggregate adds its own ModelName after its sub-object model names. Null names
            // are dropped, so an aggregate with no model name still adds its sub-objects.
            foreach (var aggregateModelName in w3dFile.Children.OfType<AggregateChunk>().SelectMany(e => e.SubObjectModelNames.Concat(new[] { e.ModelName })).Where(m => m != null).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                yield return new FileReference(aggregateModelName, FileReferenceType.Model, aggregateUsageString.Value);
            }
        }
    }
}
