/*
 * Builds a cabinet file from the software library. A header is written into an archive stream,
 * followed by the repository's companies, products, product packs, reg images and file images in
 * that fixed order. The cabinet service then compresses the result into the caller's stream.
 */
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AM.Service.Interfaces;

namespace Mimerex.API.AM.Service;

internal class GenerateCabService : ServiceBase, IGenerateCabService
{
	private readonly ISwLibRepository _swLibRepository;
	private readonly ICabinetService _cabinetService;

	public GenerateCabService(ISwLibRepository swLibRepository, ICabinetService cabinetService)
	{
		_swLibRepository = swLibRepository;
		_cabinetService = cabinetService;
	}

	#region IGenerateCabService Members

	/// <summary>
	/// The archive stream is disposed when this method returns, so compression has to finish inside
	/// the call. The caller owns cabStream, and it is left open.
	/// </summary>
	public void GenerateCabFile(Stream cabStream)
	{
		using ArchiveStream archiveStream = new();

		archiveStream.WriteSwLibHeader();

		// companies
		var companies = _swLibRepository.GetCompanies();
		archiveStream.WriteClassObjects(companies);

		// products
		var products = _swLibRepository.GetProducts();
		archiveStream.WriteClassObjects(products);

		// product packs
		var productPacks = _swLibRepository.GetProductPacks();
		archiveStream.WriteClassObjects(productPacks);

		// reg in file
		var regImages = _swLibRepository.GetRegImages();
		archiveStream.WriteClassObjects(regImages);

		// key image 
		var fileImages = _swLibRepository.GetFileImages();
		archiveStream.WriteClassObjects(fileImages);

		// A single zero byte follows the last collection, so it is the final byte of the data
		// handed to compression.
		archiveStream.WriteByte(0);

		_cabinetService.CompressData(cabStream, archiveStream);
	}

	#endregion
}
