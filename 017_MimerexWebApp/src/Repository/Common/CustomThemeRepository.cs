/*
 * Stores the custom theme as name/value rows in CustomThemeProperty, one row per color: three dark
 * colors, a primary color and three light colors. Get returns every row, Delete clears the table,
 * Insert adds the seven rows, and Update overwrites their values by name. Update only changes rows
 * that already exist, so Insert must have run first.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Repository.Common
{
    public class CustomThemeRepository : ICustomThemeRepository
    {
        /// <summary>
        /// Dapper.Contrib DeleteAll removes every CustomThemeProperty row, not only the seven color
        /// names.
        /// </summary>
        public void Delete()
        {
            using var scope = ConnectionScope.Get();

            var connection = scope.Connection;

            connection.DeleteAll<CustomThemeProperty>(scope.Transaction);
        }

		/// <summary>
		/// Returns every row of the table, including any names other than the seven colors, with no
		/// ordering applied.
		/// </summary>
		public IEnumerable<CustomThemeProperty> Get()
		{
			using var scope = ConnectionScope.Get();

			var connection = scope.Connection;

			return connection.GetAll<CustomThemeProperty>(scope.Transaction);
		}

        /// <summary>
        /// Sends all seven UPDATE statements as one batch, with the model's colors as parameters.
        /// Each statement matches on Name, so a name with no row is skipped silently and a name
        /// with several rows has all of them changed. The @$ string has no interpolation holes, so
        /// no value enters the SQL text.
        /// </summary>
        public void Update(CustomThemeEditItem model)
        {
            
            using var scope = ConnectionScope.Get();

			scope.Connection.Execute(@$"update CustomThemeProperty set Value=@DarkColor1 where Name='DarkColor1'
                      update CustomThemeProperty set Value=@DarkColor2 where Name='DarkColor2'
                      update CustomThemeProperty set Value=@DarkColor3 where Name='DarkColor3'
                      update CustomThemeProperty set Value=@PrimaryColor where Name='PrimaryColor'
                      update CustomThemeProperty set Value=@LightColor1 where Name='LightColor1'
                      update CustomThemeProperty set Value=@LightColor2 where Name='LightColor2'
                      update CustomThemeProperty set Value=@LightColor3 where Name='LightColor3'
                    ", new {
                                                DarkColor1 = model.DarkColor1,
                                                DarkColor2 = model.DarkColor2,
                                                DarkColor3 = model.DarkColor3,
                                                PrimaryColor = model.PrimaryColor,
                                                LightColor1 = model.LightColor1,
                                                LightColor2 = model.LightColor2,
                                                LightColor3 = model.LightColor3
                                            }, transaction: scope.Transaction);
        }

        /// <summary>
        /// Adds one row for each of the seven names in a single batch. The batch does not check
        /// whether a name is already present, so running it twice without Delete in between sends a
        /// second set of inserts.
        /// </summary>
        public void Insert(CustomThemeEditItem model)
        {
			using var scope = ConnectionScope.Get();
			scope.Connection.Execute(@$"insert CustomThemeProperty (Name, Value) values('PrimaryColor', @PrimaryColor)
                       insert CustomThemeProperty (Name, Value) values('DarkColor1', @DarkColor1) 
                       insert CustomThemeProperty (Name, Value) values('DarkColor2', @DarkColor2) 
                       insert CustomThemeProperty (Name, Value) values('DarkColor3', @DarkColor3) 
                       insert CustomThemeProperty (Name, Value) values('LightColor1', @LightColor1) 
                       insert CustomThemeProperty (Name, Value) values('LightColor2', @LightColor2) 
                       insert CustomThemeProperty (Name, Value) values('LightColor3', @LightColor3) 
                    ", new {
				DarkColor1 = model.DarkColor1,
				DarkColor2 = model.DarkColor2,
				DarkColor3 = model.DarkColor3,
				PrimaryColor = model.PrimaryColor,
				LightColor1 = model.LightColor1,
				LightColor2 = model.LightColor2,
				LightColor3 = model.LightColor3
			}, transaction: scope.Transaction);
		}
    }
}
