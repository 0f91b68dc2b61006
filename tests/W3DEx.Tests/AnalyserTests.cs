/*
 * Runs the reference evaluators on in-memory chunk models and the file analysers on MIX1 archives
 * written by MixTestFiles, then checks the report text. Evaluator results are compared as "type
 * filename referencedBy" strings, so order, casing and label all count; analyser tests label
 * references "test:" and set aside missing entries labelled "hardcoded:".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxriNo.W3D.Chunks;
using IxriNo.W3D.Chunks.DDB;
using IxriNo.W3D.Chunks.W3D;
using IxriNo.W3D.Mix;
using IxriNo.W3D.SurfaceEffects;
using IxriNo.W3DEx.Analysers;
using Xunit;

namespace IxriNo.W3DEx.Tests
{
	public class AnalyserTests
	{
		private static string[] Describe(IEnumerable<FileReference> references) =>
			references.Select(r => $"{r.ReferenceType} {r.Filename} {r.ReferencedBy}").ToArray();

		private static FileReference[] References(FileReferenceType type, params string[] filenames) =>
			filenames.Select(f => new FileReference(f, type, "test:" + f)).ToArray();

		[Fact]
		public void W3dModelReferencesNameTexturesSoundsAndModelsOnce()
		{
			// Holds no entries; its name leads each expected label.
			using var archive = MixTestFiles.Open("models.mix");
			// TRACK.TGA repeats track.tga in other case and is expected once, under the first
			// casing; the null sound and null sub-object add nothing.
			var w3dFile = new ChunkedFile<W3DChunkFactory>("tank.w3d", new object[]
			{
				new MeshChunk("track.tga", "hull.tga"), new MeshChunk("TRACK.TGA"), new EmitterChunk("smoke.tga"),
				new SoundRenderObjChunk(null), new SoundRenderObjChunk("engine.wav"), new AggregateChunk("turret", "barrel", null),
			});

			// The sub-object barrel is expected ahead of its aggregate's own model, turret.
			Assert.Equal(new[]
			{
				"Texture track.tga models.mix:tank.w3d:mesh", "Texture hull.tga models.mix:tank.w3d:mesh",
				"Texture smoke.tga models.mix:tank.w3d:emitter", "Sound engine.wav models.mix:tank.w3d:soundrenderobj",
				"Model barrel models.mix:tank.w3d:aggregate", "Model turret models.mix:tank.w3d:aggregate",
			}, Describe(FileReferencesEvaluator.EvaluateW3dModelReferences(archive, w3dFile)));
		}

		[Fact]
		public void ObjectsDatabaseReferencesNameEachDefinitionsFiles()
		{
			// Ids are read per definition kind: for the weapon 0x02 gives a model and 0x22 a
			// texture; the plain 0x05 chunk holds no string and adds nothing, and the data/ folder
			// is stripped.
			var weapon = new WeaponDefinitionChunk("gun", new PersistedDataChunk(
				new WeaponVariablesChunk(new StringMicroChunk(0x02, "data/shell.w3d"), new StringMicroChunk(0x22, "flame.tga"), new MicroChunk(0x05)),
				new WeaponVariables2Chunk(new StringMicroChunk(0x2D, "exhaust.tga"))));
			var ammo = new DefinitionChunk("shell", new VariablesChunk(new StringMicroChunk(0x02, "hit.w3d"), new StringMicroChunk(0x35, "trail.tga")));
			var explosion = new DefinitionChunk("blast", new VariablesChunk(new StringMicroChunk(0x07, "debris.tga")));
			var sound = new DefinitionChunk("bang", new VariablesChunk(new StringMicroChunk(0x0B, "sounds/bang.wav")));
			// Here 0x02 gives a texture, and the physical definition's null variables add nothing;
			// both inner definitions report under the soldier's label.
			var soldier = new SoldierDefinitionChunk("grunt", new VariablesChunk(new StringMicroChunk(0x0A, "grunt.w3d")),
				new DefinitionChunk("damagable", new VariablesChunk(new StringMicroChunk(0x02, "dead.tga"))),
				new DefinitionChunk("physical", null));
			var database = new ChunkedFile<SubSystemFactory>("objects.ddb", new object[]
			{
				new DefinitionSubSystem(new[] { weapon }, new[] { ammo, new DefinitionChunk("empty", null) }, new[] { explosion }, new[] { sound }, new[] { soldier }),
			});

			Assert.Equal(new[]
			{
				"Model shell.w3d weapon:gun", "Texture flame.tga weapon:gun", "Texture exhaust.tga weapon:gun",
				"Model hit.w3d ammo:shell", "Texture trail.tga ammo:shell", "Texture debris.tga explosion:blast",
				"Sound bang.wav sound:bang", "Model grunt.w3d solider:grunt", "Texture dead.tga solider:grunt",
			}, Describe(FileReferencesEvaluator.EvaluateObjectsDatabaseReferences(database)));
			// A database with no children gives an empty result, not an exception.
			Assert.Empty(FileReferencesEvaluator.EvaluateObjectsDatabaseReferences(new ChunkedFile<SubSystemFactory>("none.ddb", new object[0])));
		}

		[Fact]
		public void SurfaceEffectsReferencesNameDecalsAndEmittersOnce()
		{
			// HOLE.tga is expected once; all decals come before the emitter dust, though dust is
			// in the first surface type.
			var surfaceEffects = new SurfaceEffectsModel(
				new SurfaceType(new SurfaceHitter(new[] { "hole.tga" }, new[] { "dust" })),
				new SurfaceType(new SurfaceHitter(new[] { "HOLE.tga", "splash.tga" }, new string[0])));

			Assert.Equal(new[]
			{
				"Texture hole.tga surfaceeffects:decals", "Texture splash.tga surfaceeffects:decals", "Model dust surfaceeffects:emitters",
			}, Describe(FileReferencesEvaluator.EvaluateSurfaceEffectsReferences(surfaceEffects)));
		}

		/// <summary>
		/// Two archives that share one identical texture, and one of equal size but other bytes
		/// past the first comparison block.
		/// </summary>
		[Fact]
		public void TextureAnalysisFindsUnusedMissingAndDuplicateTextures()
		{
			var same = MixTestFiles.Bytes(20000, 5);
			var other = (byte[])same.Clone();
			other[15000]++;
			using var first = MixTestFiles.Open("first.mix", ("rock.tga", same), ("grass.tga", same), ("Sun.tga", new byte[1]), ("old.dds", new byte[2]));
			using var second = MixTestFiles.Open("second.mix", ("ROCK.tga", same), ("grass.tga", other), ("notes.txt", new byte[1]));

			// Texture references match without extension and ignoring case, so rock.dds uses
			// rock.tga and Grass uses grass.tga; the model reference old leaves old.dds unused,
			// while notes.txt and the hardcoded Sun.tga are not listed.
			var result = TextureFilesAnalyser.AnalyseTextureFiles(new List<MixArchive> { first, second },
				References(FileReferenceType.Texture, "rock.dds", "Grass", "lost.tga").Concat(References(FileReferenceType.Model, "old")).ToList());

			Assert.Equal(new[] { "old.dds" }, result.UnusedFiles.Select(f => f.Filename));
			// Missing names lose their extension, so lost.tga is reported as lost.
			var missing = result.MissingFiles.Where(f => !f.ReferencedBy[0].StartsWith("hardcoded:")).Single();
			Assert.Equal(("lost", "test:lost.tga"), (missing.Filename, missing.ReferencedBy.Single()));
			Assert.DoesNotContain(result.MissingFiles, f => f.Filename == "Sun");
			// The grass.tga copies match in name and size but differ at byte 15000, and grass.tga
			// shares rock.tga's bytes under another name, so only the rock pair counts.
			var duplicate = Assert.Single(result.DuplicateFiles);
			Assert.Equal(new[] { "first.mix:rock.tga", "second.mix:ROCK.tga" }, duplicate.Copies);
		}

		[Fact]
		public void ModelAnalysisSparesHumanAnimationsAndHardcodedModels()
		{
			using var archive = MixTestFiles.Open("models.mix", ("tank.w3d", new byte[4]), ("h_a_walk.w3d", new byte[4]), ("IF_RENLOGO.w3d", new byte[1]), ("crate.W3D", new byte[2]), ("tank.tga", new byte[1]));
			using var copy = MixTestFiles.Open("copy.mix", ("TANK.w3d", new byte[4]));

			// crate.W3D counts as a model despite its upper case extension, and the texture
			// reference crate does not use it; the h_a_ file, IF_RENLOGO.w3d and tank.tga are not
			// reported unused.
			var result = ModelFilesAnalyser.AnalyseModelFiles(new List<MixArchive> { archive, copy },
				References(FileReferenceType.Model, "Tank", "bunker.w3d").Concat(References(FileReferenceType.Texture, "crate")).ToList());

			Assert.Equal(new[] { "crate.W3D" }, result.UnusedFiles.Select(f => f.Filename));
			Assert.Equal(new[] { "bunker" }, result.MissingFiles.Where(f => !f.ReferencedBy[0].StartsWith("hardcoded:")).Select(f => f.Filename));
			Assert.Equal(new[] { "models.mix:tank.w3d", "copy.mix:TANK.w3d" }, Assert.Single(result.DuplicateFiles).Copies);
		}

		[Fact]
		public void SoundAnalysisMatchesNamesWithTheirExtension()
		{
			using var archive = MixTestFiles.Open("sounds.mix", ("shot.wav", new byte[3]), ("boom.wav", new byte[3]), ("theme.MP3", new byte[5]));
			using var copy = MixTestFiles.Open("copy.mix", ("Shot.WAV", new byte[3]), ("theme.mp3", new byte[6]));

			// Sound names keep their extension: the reference boom matches no file, so boom is
			// missing and boom.wav unused; the theme copies differ in size, 5 and 6 bytes, so are
			// not duplicates.
			var result = SoundFilesAnalyser.AnalyseSoundFiles(new List<MixArchive> { archive, copy },
				References(FileReferenceType.Sound, "SHOT.wav", "boom", "theme.mp3"));

			Assert.Equal(new[] { "boom.wav" }, result.UnusedFiles.Select(f => f.Filename));
			Assert.Equal(new[] { "boom" }, result.MissingFiles.Select(f => f.Filename));
			Assert.Equal(new[] { "sounds.mix:shot.wav", "copy.mix:Shot.WAV" }, Assert.Single(result.DuplicateFiles).Copies);
		}

		[Fact]
		public void ReportListsUnusedMissingAndDuplicateFiles()
		{
			var result = new FilesAnalyserResult(
				new[] { new FileAnalysisResult("old.dds") },
				new[] { new MissingFileAnalysisResult("lost", new[] { "weapon:gun", "ammo:shell" }) },
				new[] { new DuplicateFileAnalysisResult("rock.tga", new[] { "a.mix:rock.tga", "b.mix:rock.tga" }) });
			using var stream = new MemoryStream();

			result.PrintReport(stream);

			// Read after PrintReport, the stream must still be open. Sections are split by two
			// empty lines, detail lines are indented four spaces and comma-joined, and SkipLast(1)
			// drops the empty piece after the final newline.
			stream.Position = 0;
			Assert.Equal(new[]
			{
				"List of all unused files;", "old.dds", "", "",
				"List of all missing files;", "lost", "    Used By: weapon:gun, ammo:shell", "", "",
				"List of all duplicate files;", "rock.tga", "    Copies: a.mix:rock.tga, b.mix:rock.tga",
			}, new StreamReader(stream).ReadToEnd().Split(Environment.NewLine).SkipLast(1));
		}
	}
}
