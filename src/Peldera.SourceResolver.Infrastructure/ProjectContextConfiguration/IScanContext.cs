/*
 * Declares project and temporary paths plus a keyed value store that takes factories, so values
 * need only be built when a key is missing or updated.
 */
using System;

namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;

public interface IScanContext
{
	string ProjectPath { get; }
	string TemporaryFilesPath { get; }

	T GetOrAddContextValue<T>(string key, Func<T> valueFactory);
	T AddOrUpdateContextValue<T>(string key, Func<T> valueFactory, Func<T, T> updateFactory);
}
