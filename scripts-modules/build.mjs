// Writes each module a script may require (SylaZa.Application.Scripts.ScriptModules.Available, less atob and
// btoa, which the prelude answers itself) to dist/<specifier with / as _>.js as CommonJS text: evaluated as
// `(function (module, exports) { <text>\n})` and called with a fresh `module = { exports: {} }`, it leaves the
// module's exports on module.exports, in a plain ES engine without Node's built-ins. Also copies handlebars'
// browser build for the visualizer. Run by ScriptModules.targets after `npm ci`.
import { build, transform } from 'esbuild';
import { mkdir, readFile, rm, writeFile } from 'node:fs/promises';
import { createRequire } from 'node:module';
import path from 'node:path';
import { fileURLToPath } from 'node:url';

const here = path.dirname(fileURLToPath(import.meta.url));
const dist = path.join(here, 'dist');
const require = createRequire(import.meta.url);

// A package's own browser (UMD) build, where it ships one.
const shipped = {
  'lodash': 'lodash/lodash.min.js',
  'moment': 'moment/min/moment.min.js',
  'crypto-js': 'crypto-js/crypto-js.js',
  'chai': 'chai/chai.js',
  'tv4': 'tv4/tv4.js',
  'ajv': 'ajv/dist/ajv.min.js',
  'csv-parse/lib/sync': 'csv-parse/lib/browser/sync.js',
};

// The rest, bundled for the browser; each text is the module's CommonJS entry.
const bundled = {
  'uuid': "module.exports = require('uuid');",
  'xml2js': "module.exports = require('xml2js');",
  'cheerio': "module.exports = require('cheerio');",
};

// What the bundled packages reach of Node: events from its npm port, the rest as the little they use.
const shims = {
  events: null,
  timers: 'module.exports = { setImmediate: function (run) { var rest = [].slice.call(arguments, 1); Promise.resolve().then(function () { run.apply(null, rest); }); } };',
  stream: 'module.exports = {};',
  string_decoder: 'module.exports = {};',
};

const node = {
  name: 'node-shims',
  setup(on) {
    on.onResolve({ filter: /^(node:)?(events|timers|stream|string_decoder)$/ }, (args) => {
      const name = args.path.replace(/^node:/, '');
      return shims[name] === null
        ? { path: require.resolve('events/events.js') }
        : { path: name, namespace: 'node-shim' };
    });
    on.onLoad({ filter: /.*/, namespace: 'node-shim' }, (args) => ({ contents: shims[args.path], loader: 'js' }));
  },
};

const file = (specifier) => path.join(dist, specifier.replaceAll('/', '_') + '.js');

await rm(dist, { recursive: true, force: true });
await mkdir(dist, { recursive: true });

for (const [specifier, source] of Object.entries(shipped)) {
  const text = await readFile(require.resolve(source), 'utf8');
  // Minified only: no format change, so the UMD wrapper still finds `module` and `exports`.
  const { code } = await transform(text, { minify: true, target: 'es2020', charset: 'utf8' });
  await writeFile(file(specifier), code);
}

for (const [specifier, entry] of Object.entries(bundled)) {
  await build({
    stdin: { contents: entry, resolveDir: here, loader: 'js' },
    bundle: true,
    platform: 'browser',
    format: 'cjs',
    target: 'es2020',
    minify: true,
    charset: 'utf8',
    legalComments: 'none',
    define: { global: 'globalThis', 'process.env.NODE_ENV': '"production"' },
    plugins: [node],
    outfile: file(specifier),
    logLevel: 'warning',
  });
}

await writeFile(path.join(dist, 'handlebars.min.js'), await readFile(require.resolve('handlebars/dist/handlebars.min.js')));
console.log(`scripts-modules: ${Object.keys(shipped).length + Object.keys(bundled).length} modules and handlebars written to ${dist}`);
