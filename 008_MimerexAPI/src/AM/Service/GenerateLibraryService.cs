/*
 * Exports the software library from the repository in two forms: a cabinet archive and a
 * gzip-compressed JSON document. Both use the same five record sets: companies, products, product
 * packs, registry images and file images. The archive writes a header, then each set in that
 * order, then a terminating zero byte, and compresses the result into the caller's stream. The
 * JSON form first rewrites validity and company flags on the fetched objects and then serializes
 * them with the library's options.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.SwLibrary;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;

using System.Text.Json;

namespace Mimerex.API.AM.Service;

internal class GenerateLibraryService : ServiceBase, IGenerateLibraryService
{
	private readonly ISwLibRepository _swLibRepository;
	private readonly ICabinetService _cabinetService;

	public GenerateLibraryService(ISwLibRepository swLibRepository, ICabinetService cabinetService)
	{
		_swLibRepository = swLibRepository;
		_cabinetService = cabinetService;
	}

	public void GenerateCabFile(Stream cabStream)
	{
		using (var stream = new ArchiveStream())
		{
			stream.WriteSwLibHeader();
			foreach (var company in _swLibRepository.GetCompanies())
				company.WriteToArchive(stream);
			foreach (var product in _swLibRepository.GetProducts())
				product.WriteToArchive(stream);
			foreach (var pack in _swLibRepository.GetProductPacks())
				pack.WriteToArchive(stream);
			foreach (var regImage in _swLibRepository.GetRegImages())
				regImage.WriteToArchive(stream);
			// File images are fetched with false here but with true in GenerateJsonFile.
			foreach (var fileImage in _swLibRepository.GetFileImages(false))
				fileImage.WriteToArchive(stream);

			// END
			stream.WriteByte(0);

			// Compression reads the finished archive, so it follows the terminating byte and runs
			// before the using block disposes the stream.
			_cabinetService.CompressData(cabStream, stream);
		}
	}

	public byte[] GenerateJsonFile()
	{
		var dict = new Dictionary<string, object>();
		dict["formatVersion"] = 1;
		// Local time, not UTC.
		dict["date"] = DateTime.Now;
		dict["certificator"] = "__ALC__";

		var companies = _swLibRepository.GetCompanies();
		foreach (var company in companies)
		{
			// A true IsValid becomes null while false or null stays, so the output carries only
			// non-true validity; the role flags are cleared outright.
			company.IsValid = company.IsValid == true ? null : company.IsValid;
			company.IsProducer = null;
			company.IsReseller = null;
			company.IsPrint = null;
		}
		dict["companies"] = companies;

		var products = _swLibRepository.GetProducts();
		foreach (var product in products)
		{
			product.IsValid = product.IsValid == true ? null : product.IsValid;
		}
		dict["products"] = products;

		var productPacks = _swLibRepository.GetProductPacks();
		foreach (var pack in productPacks)
		{
			pack.IsValid = pack.IsValid == true ? null : pack.IsValid;
		}
		dict["productPacks"] = productPacks;

		var regImages = _swLibRepository.GetRegImages();
		foreach (var regImage in regImages)
		{
			regImage.IsValid = regImage.IsValid == true ? null : regImage.IsValid;
		}
		dict["regImages"] = regImages;

		var fileImages = _swLibRepository.GetFileImages(true);
		foreach (var fileImage in fileImages)
		{
			fileImage.IsValid = fileImage.IsValid == true ? null : fileImage.IsValid;
		}
		dict["fileImages"] = fileImages;

		var json = JsonSerializer.Serialize(dict, SwLibrary.GetJsonSerializerOptions());

		return GZipUtil.Compress(json);
	}
}
