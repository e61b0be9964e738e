#!/bin/sh
# Makes the module files the module server serves: the DSI sentence recordings (spoken with
# espeak-ng, 44.1 kHz 16-bit mono) zipped per language, and a short noise for the audio assessment.
# Needs espeak-ng, sox and zip (Debian packages).
set -e
cd "$(dirname "$0")"
tmp=$(mktemp -d)
make() # voice prefix sentences...
{
    voice=$1; prefix=$2; shift 2; i=1
    for sentence in "$@"; do
        espeak-ng -v "$voice" -s 280 -w "$tmp/raw.wav" "$sentence"
        sox "$tmp/raw.wav" -r 44100 -b 16 -c 1 "$tmp/$prefix$i.wav" silence 1 0.02 1% reverse silence 1 0.02 1% reverse
        i=$((i + 1))
    done
}
make en DSI_ "Agree with him only to find out" "Down by the time is real enough" "Go change your car color is red" \
    "Women view men with green paper should" "Built the government with a force almost" "Small boat with a picture has become"
make es DSI_SP "Que ignora el fin principal es lograr" "La puerta ancha para ser mas rápido" "Gusta mucho comer te da mucho para" \
    "Cuarto golpe de estado y el campo" "Siempre y corre mucho mas bonito que" "Confianza en mi alma queda dentro de"
rm -f DSI.zip DSI_SP.zip
(cd "$tmp" && zip -q -9 "$OLDPWD/DSI.zip" DSI_[0-9].wav && zip -q -9 "$OLDPWD/DSI_SP.zip" DSI_SP*.wav)
sox -n -r 44100 -b 16 -c 1 SSN_babble_s.wav synth 0.5 pinknoise vol 0.2
rm -rf "$tmp"
