using Quavelix.Domain.Configuration;

// Version shown in the status bar, written into exports and compared with the online version file.
[assembly: QuavelixVersion("1.0.0", "2024-01-01")]
